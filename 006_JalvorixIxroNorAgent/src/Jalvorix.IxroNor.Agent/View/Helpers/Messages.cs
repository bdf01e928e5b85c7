/*
 * Static helper that wraps a message and a fixed second string in a MessageViewModel and shows it
 * in a modal MessageView, blocking until it closes.
 */
using System;
using Jalvorix.IxroNor.Agent.ViewModel;

namespace Jalvorix.IxroNor.Agent.View.Helpers
{
    class Messages
    {
        public static void Show(String message)
        {
            MessageView messageView = new MessageView(new MessageViewModel(message, "Jalvorix.IxroNor.Agent"));
            messageView.ShowDialog();
        }
    }
}
