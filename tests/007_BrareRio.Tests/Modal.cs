using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace BrareRio.Tests
{
  /// <summary>Answers the modal dialogs that an action opens, as a user would, and lists their captions.</summary>
  static class Modal
  {
    public static List<string> Answer(DialogResult result, Action action)
    {
      var captions = new List<string>();
      var timer = new Timer { Interval = 50 };
      timer.Tick += (s, e) =>
      {
        foreach (Form f in System.Windows.Forms.Application.OpenForms)
          if (f.Modal && f.Visible)
          {
            captions.Add(f.Text);
            f.DialogResult = result;
            break;
          }
      };
      timer.Start();
      try { action(); }
      finally { timer.Stop(); timer.Dispose(); }
      return captions;
    }
  }
}
