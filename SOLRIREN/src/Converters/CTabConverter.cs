/*
 * Builds a fresh list of MyTabItemsTop items from a collection of CTabControl view models. Each
 * item binds to its tab and takes the tab's Name as its title. Its content uses the
 * ControlTemplate passed as the binding parameter, and its select and delete commands come from
 * the shared TabsController. Only tabs whose CanDeleted is true get a delete command. A null
 * collection gives null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using SOLRIREN.Components;
using System.Windows.Controls;
using System.Windows.Input;

namespace SOLRIREN.Converters
{
    public class CTabConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            System.Console.WriteLine("CTabConverter Convert");


            // A null value passes this cast and leads to the null result below, while a non-null
            // value that is not enumerable throws here.
            System.Collections.IEnumerable valAsIterator = (System.Collections.IEnumerable)value;
            if (valAsIterator != null)
            {
                // The binding parameter must be a ControlTemplate or null.
                ControlTemplate template = (ControlTemplate)parameter;
                List<MyTabItemsTop> tabItems = new List<MyTabItemsTop>();

                // The foreach casts each element to CTabControl, so the collection must hold only
                // those.
                foreach (TWS_Models.ViewModels.TabControl.CTabControl myTab in valAsIterator)
                {
                    ICommand deleteCommand;
                    if (myTab.CanDeleted == true)
                    {
                        deleteCommand = TWS_ContextPO.CContextPO.Controllers.TabsController.Command_DeleteTab;
                    }
                    else
                    {
                        // Tabs that cannot be deleted get a null Remove command.
                        deleteCommand = null;
                    }

                    ICommand selectCommand = TWS_ContextPO.CContextPO.Controllers.TabsController.Command_SelectTab;

                    MyTabItemsTop myTabItem = new MyTabItemsTop()
                    {
                        DataContext = myTab,
                        Title = myTab.Name,
                        Content = new ContentControl() { Template = template, DataContext = myTab },
                        Remove = deleteCommand,
                        RemoveParameter = myTab.Id,
                        Select = selectCommand,
                        SelectParameter = myTab,
                    };
                    tabItems.Add(myTabItem);
                }

                // A new list is built each time the binding re-evaluates, so earlier items are
                // replaced, not updated.
                return tabItems;
            }

            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
