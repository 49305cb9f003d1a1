using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace LS_Configurator.Tests
{
    /// <summary>
    /// Answers the modal dialogs that an action opens, from a Windows Forms timer that runs inside
    /// the dialog's own message loop.
    /// </summary>
    static class Dialogs
    {
        public static List<Form> Answer(Action action, Action<Form> answer)
        {
            List<Form> seen = new List<Form>();
            using (Timer timer = new Timer() { Interval = 100 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
                    {
                        seen.Add(dialog);
                        answer(dialog);
                    }
                };
                timer.Start();
                action();
            }
            return seen;
        }
    }
}
