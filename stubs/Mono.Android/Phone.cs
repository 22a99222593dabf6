// Stand-in for the phone itself: what its screen shows besides the top activity (toasts, notifications,
// sounds, dialogs, opened addresses) is printed as a line; dialogs wait for an answer from the launcher.
using System;
using System.Collections.Generic;

namespace StandIn
{
    public static class Phone
    {
        public class Dialog
        {
            public string Text;
            public string[] Buttons;
            public Action<string> Answer;
        }

        public static readonly List<Dialog> Dialogs = new List<Dialog>();

        // The activity stack, top last; only the main looper touches it.
        public static readonly List<Android.App.Activity> Activities = new List<Android.App.Activity>();

        // Every line the phone has shown, for the launcher's waitfor.
        public static readonly List<string> Lines = new List<string>();

        public static void Show(string line)
        {
            lock (Dialogs)
            {
                Lines.Add(line);
                Console.WriteLine(line);
            }
        }

        public static void Ask(string text, string[] buttons, Action<string> answer)
        {
            Show("[dialog] " + text + " [" + string.Join("|", buttons) + "]");
            lock (Dialogs)
                Dialogs.Add(new Dialog { Text = text, Buttons = buttons, Answer = answer });
        }
    }
}
