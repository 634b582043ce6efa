using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using ExtraMethods;

namespace Estimating.Tests.Mono.V15WinForms
{
    /// <summary>
    /// ExtraMethods' size picker: the size it returns when it closes, from the preset list or typed by hand.
    /// </summary>
    internal static class SizeSelectionTests
    {
        public static IEnumerable<KeyValuePair<string, Action>> All()
        {
            yield return Check.Test("SizeSelectionReturnsThePresetOrTheTypedSize", SizeSelectionReturnsThePresetOrTheTypedSize);
        }

        /// <summary>
        /// Closed as shown, the second preset comes back; with "set manually" checked, the typed
        /// size does, and text that is no number gives 0.
        /// </summary>
        private static void SizeSelectionReturnsThePresetOrTheTypedSize()
        {
            Check.Equal(16777214, Close(null), "the default preset");
            Check.Equal(5000000, Close("5000000"), "a typed size");
            Check.Equal(0, Close("5 MB"), "a typed size that is no number");
        }

        private static int Close(string typed)
        {
            using (frmSplitImageSizeSelection form = new frmSplitImageSizeSelection())
            {
                form.Show();
                Application.DoEvents();
                if (typed != null)
                {
                    // Checking the box shows a caution message first: it is closed as soon as it opens.
                    Timer closeCaution = new Timer { Interval = 200 };
                    closeCaution.Tick += delegate
                    {
                        foreach (Form open in Application.OpenForms.Cast<Form>().Where(f => f != form).ToList())
                        {
                            open.Close();
                        }
                    };
                    closeCaution.Start();
                    ((CheckBox)form.Controls["checkManually"]).Checked = true;
                    closeCaution.Dispose();
                    form.Controls["textValue"].Text = typed;
                }
                form.Close();
                return form.ResultValue;
            }
        }
    }
}
