/*
 * Adds helpers to ObservableCollection for converting a sequence, adding in bulk, iterating a
 * snapshot and sorting in place by a key. The overloads without a comparer use Comparer<U>.Default
 * and pass it to the comparer overloads. Those run a bubble sort that moves items with Remove and
 * Insert, so the same collection instance raises change notifications rather than being replaced.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace TWS_Models.Extensions
{
    public static class CObservableCollectionExt
    {
        #region Méthodes Publiques
        public static ObservableCollection<T> ToObservableCollection<T>(this IEnumerable<T> source)
        {
            return new ObservableCollection<T>(source);
        }

        public static void AddRange<T>(this ObservableCollection<T> source, IEnumerable<T> elements)
        {
            // Items are added one at a time, so subscribers get one Add notification per element.
            foreach (var element in elements)
                source.Add(element);
        }

        public static void ForEach<T>(this ObservableCollection<T> source, Action<T> action)
        {
            // Iterating a copy lets the action add or remove items in the source during the loop.
            foreach (var element in source.ToArray())
            {
                action(element);
            }

        }

        public static void Sort<T, U>(this ObservableCollection<T> source, Func<T, U> selector)
        {
            source.Sort(selector, Comparer<U>.Default);
        }

        public static void SortDescending<T, U>(this ObservableCollection<T> source, Func<T, U> selector)
        {
            source.SortDescending(selector, Comparer<U>.Default);
        }


        public static void SortDescending<T, U>(this ObservableCollection<T> source, Func<T, U> selector, IComparer<U> comparer)
        {
            // Each pass moves the smallest remaining key to index i; for keys 1,3,2 the first pass
            // gives 3,2,1.
            for (int i = source.Count - 1; i >= 0; --i)
            {
                for (int j = 1 ; j <= i ; ++j)
                {
                    T o1 = source.ElementAt(j - 1);
                    T o2 = source.ElementAt(j);
                    U k1 = selector(o1);
                    U k2 = selector(o2);

                    if(comparer.Compare(k1,k2) < 0)
                    {
                        // Removing o1 shifts o2 down to index j-1, so inserting o1 at j swaps the
                        // pair.
                        source.Remove(o1);
                        source.Insert(j, o1);
                    }
                }
            }
        }

        public static void Sort<T, U>(this ObservableCollection<T> source, Func<T, U> selector, IComparer<U> comparer)
        {
            for (int i = source.Count - 1; i >= 0; --i)
            {
                for (int j = 1; j <= i; ++j)
                {
                    T o1 = source.ElementAt(j - 1);
                    T o2 = source.ElementAt(j);
                    U k1 = selector(o1);
                    U k2 = selector(o2);

                    // Swapping only on a strictly greater key keeps items with equal keys in their
                    // existing order.
                    if (comparer.Compare(k1, k2) > 0)
                    {
                        source.Remove(o1);
                        source.Insert(j, o1);
                    }
                }
            }
        } 
        #endregion
    }
}
