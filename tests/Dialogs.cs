using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;

/// <summary>
/// Runs a command on one UI thread and answers the modal dialogs it opens, one step a dialog,
/// in the order given, as a user would. Every dialog's text is recorded; a dialog with no step
/// left is cancelled and fails the run.
/// </summary>
static class Dialogs
{
    private static readonly Thread thread;
    private static readonly BlockingCollection<Action> work = new BlockingCollection<Action>();

    static Dialogs()
    {
        thread = new Thread(() =>
        {
            foreach (Action next in work.GetConsumingEnumerable())
                next();
        });
        thread.IsBackground = true;
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
    }

    /// <summary>Runs the action on the UI thread and waits for it.</summary>
    public static T OnUI<T>(Func<T> action)
    {
        T result = default(T);
        Exception error = null;
        var done = new ManualResetEvent(false);
        work.Add(() =>
        {
            try { result = action(); }
            catch (Exception e) { error = e; }
            done.Set();
        });
        if (!done.WaitOne(TimeSpan.FromMinutes(2)))
            throw new TimeoutException("The UI thread did not finish");
        if (error != null)
            throw new TargetInvocationException(error);
        return result;
    }

    public static void OnUI(Action action)
    {
        OnUI(() => { action(); return 0; });
    }

    /// <summary>Runs the command, answering its dialogs with the steps; gives each dialog's text.</summary>
    public static List<string> Answer(Action command, params Action<Form>[] steps)
    {
        var seen = new List<string>();
        var handled = new HashSet<Form>();
        int step = 0;
        string unexpected = null;
        OnUI(() =>
        {
            var timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (s, e) =>
            {
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && f.Visible && !handled.Contains(f));
                if (form == null)
                    return;
                handled.Add(form);
                seen.Add(TextOf(form));
                if (step < steps.Length)
                    steps[step++](form);
                else
                {
                    unexpected = unexpected ?? TextOf(form);
                    form.DialogResult = DialogResult.Cancel;
                }
            };
            timer.Start();
            try { command(); }
            finally { timer.Dispose(); }
        });
        if (unexpected != null)
            throw new InvalidOperationException("Unexpected dialog: " + unexpected);
        if (step < steps.Length)
            throw new InvalidOperationException("Dialogs left unanswered: " + (steps.Length - step) + "; seen: " + string.Join(" | ", seen));
        return seen;
    }

    /// <summary>A form's caption and its message (MessageBox draws its message; Mono keeps it in a field).</summary>
    public static string TextOf(Form form)
    {
        FieldInfo field = form.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic);
        return form.Text + ": " + (field != null ? field.GetValue(form) : string.Join(" ", Controls(form).Select(c => c.Text)));
    }

    public static IEnumerable<Control> Controls(Control parent)
    {
        foreach (Control c in parent.Controls)
        {
            yield return c;
            foreach (Control child in Controls(c))
                yield return child;
        }
    }

    public static T Find<T>(Form form, string name) where T : Control
    {
        return (T)Controls(form).First(c => c.Name == name);
    }

    /// <summary>Clicks the button with this text (a MessageBox's too); steps can be chained.</summary>
    public static Action<Form> Click(string text)
    {
        return form =>
        {
            Button button = Controls(form).OfType<Button>().FirstOrDefault(b => b.Text.Replace("&", "") == text);
            if (button == null)
                throw new InvalidOperationException("No button " + text + " in " + TextOf(form));
            form.BeginInvoke((Action)button.PerformClick);
        };
    }

    /// <summary>Closes a message box, or any dialog, with OK.</summary>
    public static readonly Action<Form> OK = form => form.BeginInvoke((Action)(() => form.DialogResult = DialogResult.OK));

    /// <summary>Sets the named controls first (text for a text box, Checked for a check box or radio).</summary>
    public static Action<Form> Set(Action<Form> then, params object[] nameValues)
    {
        return form =>
        {
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                Control c = Find<Control>(form, (string)nameValues[i]);
                if (c is ButtonBase && !(c is Button))
                    c.GetType().GetProperty("Checked").SetValue(c, nameValues[i + 1]);
                else
                    c.Text = (string)nameValues[i + 1];
            }
            then(form);
        };
    }
}
