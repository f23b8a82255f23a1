/*
 * Runs a delegate on a new thread in a single-threaded apartment and returns a Task that completes
 * when it returns, or faults with the exception it throws, so callers can await STA-bound work.
 */
namespace TWS_ViewModels.Tools
{
    #region Using directives.

    using System;
    using System.Threading;
    using System.Threading.Tasks;
    
    #endregion

    public static class StaTasks
    {
        public static Task Start( Action action )
        {
            // The object type argument is only a placeholder, and the result is always null.
            var tcs = new TaskCompletionSource< object >();
            var thread = new Thread( () =>
            {
                try
                {
                    action();
                    tcs.SetResult( null );
                }
                catch ( Exception e )
                {
                    // Catching here moves the exception into the task instead of letting it end
                    // the process as unhandled.
                    tcs.SetException( e );
                }
            } );
            
            // Apartment state must be set before Start; setting it after the thread has started
            // throws.
            thread.SetApartmentState( ApartmentState.STA );
            thread.Start();
            
            return tcs.Task;
        }

        public static Task<TResult> Start< TResult >( Func< TResult > function )
        {
            var tcs = new TaskCompletionSource< TResult >();
            var thread = new Thread( () =>
            {
                try
                {
                    tcs.SetResult( function() );
                }
                catch ( Exception e )
                {
                    tcs.SetException( e );
                }
            } );
            
            thread.SetApartmentState( ApartmentState.STA );
            thread.Start();
            
            return tcs.Task;
        }
    }
}
