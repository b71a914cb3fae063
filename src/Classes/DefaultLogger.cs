/*
 * Shows error, info and yes/no message boxes owned by the given window, for callers on any thread.
 * Each public method formats or forwards its text and runs the box through the window's Dispatcher
 * with Invoke, so the caller waits until the user closes it.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using Rendario.Infra.LogViewer.Interfaces;
using System.Windows.Threading;
using System.Windows.Media.Effects;
using System.Media;

namespace Rendario.Infra.LogViewer.Classes
{
#pragma warning disable 67
    public class DefaultLogger : IUiLoggerWithUserInput
    {
        private readonly Dispatcher dispatcher;
        private readonly Window window;
        private readonly Action<string> reportErrorAction;
        private readonly Action<string> reportInfoAction;
        private readonly Func<string, string, bool> askYesNoAction;

        public DefaultLogger(Window window)
        {
            // Captured once so that each later call is marshalled to the thread that owns the
            // window.
            dispatcher = window.Dispatcher;
            this.window = window;
            this.reportErrorAction = new Action<string>(OnReportError);
            this.reportInfoAction = new Action<string>(OnReportInfo);
            this.askYesNoAction = new Func<string, string, bool>(OnAskYesNo);
        }

        public void ReportError(String format, params Object[] parameters)
        {
            // Formatting happens on the calling thread, so a malformed format string throws there
            // before any box is shown.
            var msg = string.Format(format, parameters);
            dispatcher.Invoke(reportErrorAction, DispatcherPriority.Normal, msg);
        }

        public void ReportInfo(String format, params Object[] parameters)
        {
            var msg = string.Format(format, parameters);
            dispatcher.Invoke(reportInfoAction, DispatcherPriority.Normal, msg);
        }

        public Boolean AskYesNo(String header, String message)
        {
            var answer = dispatcher.Invoke(askYesNoAction, DispatcherPriority.Normal, header, message) as bool?;
            // A null or non-bool result counts as yes; otherwise the Yes button maps to true and
            // No to false.
            return (!answer.HasValue || answer.Value);
        }

        private void OnReportError(string msg)
        {
            MessageBox.Show(window, msg, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        private void OnReportInfo(string msg)
        {
            MessageBox.Show(window, msg, "Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        private bool OnAskYesNo(String header, string msg)
        {
            // Yes is the default button.
            var result = MessageBox.Show(window, msg, header, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes);
            return result == MessageBoxResult.Yes;
        }
    }
#pragma warning restore 67
}
