/*
 * Runs an action on the WPF application's UI thread, calling it directly when the caller already
 * has dispatcher access and otherwise through a blocking Dispatcher.Invoke; any exception from
 * either path is caught and discarded.
 */
using System;
using System.Windows;
using System.Windows.Threading;

namespace norvenor.DesktopApp.ServiceWrapper
{
    public class AppDispatcher
    {
        public static void Invoke(Action action)
        {
            try
            {
                Dispatcher dispatchObject = Application.Current.Dispatcher;

                if (dispatchObject.CheckAccess())
                {
                    action();
                }
                else
                {
                    dispatchObject.Invoke(action);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
