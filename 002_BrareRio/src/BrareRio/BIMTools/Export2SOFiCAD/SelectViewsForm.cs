/*
 * Shows a modal dialog over SelectViewsData. The constructor fills a checked list from
 * PrintableViews, pre-checking the views already in SelectedViews, and keeps the views in a
 * parallel list so that a checked index maps back to its View. The OK handler rebuilds the
 * selection from the checked indices, while Cancel closes the form through its own DialogResult
 * without touching the data.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using View = Autodesk.Revit.DB.View;

namespace BrareRio.BIMTools.Export2SOFiCAD
{
    /// <summary>
    /// Lists the printable views with check boxes. OK stores the checked views as the selected
    /// views; with none checked it shows a message and returns Retry, so that the caller shows
    /// the form again.
    /// </summary>
    public class SelectViewsForm : System.Windows.Forms.Form
    {
        SelectViewsData m_data;
        ResourceProvider m_resMgr;
        /// <summary>
        /// Kept in the same order as the list box items, so m_views[i] is the view shown at item i;
        /// the two lists must always be filled together.
        /// </summary>
        List<View> m_views = new List<View>();
        CheckedListBox m_listViews = new CheckedListBox();

        public SelectViewsForm(SelectViewsData data, ResourceProvider resMgr)
        {
            m_data = data;
            m_resMgr = resMgr;
            Text = resMgr.GetString("SELECTED_VIEWS");
            m_listViews.CheckOnClick = true;
            m_listViews.Dock = DockStyle.Fill;
            foreach (View view in data.PrintableViews)
            {
                m_views.Add(view);
                // The label is only the view name, so two views with the same name are told apart
                // by position alone.
                m_listViews.Items.Add(view.ViewName, data.SelectedViews.Contains(view));
            }
            // OK has no preset DialogResult, so whether and how the form closes is decided in
            // buttonOK_Click.
            Button buttonOK = new Button { Text = "OK", Dock = DockStyle.Bottom };
            buttonOK.Click += new EventHandler(buttonOK_Click);
            Button buttonCancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, DialogResult = DialogResult.Cancel };
            AcceptButton = buttonOK;
            CancelButton = buttonCancel;
            Controls.Add(m_listViews);
            Controls.Add(buttonOK);
            Controls.Add(buttonCancel);
        }

        private void buttonOK_Click(object sender, EventArgs e)
        {
            // A fresh set is built on each click, so views unchecked since the last OK drop out of
            // the selection.
            ViewSet selected = new ViewSet();
            foreach (int index in m_listViews.CheckedIndices)
            {
                selected.Insert(m_views[index]);
            }
            if (selected.IsEmpty)
            {
                MessageBox.Show(m_resMgr.GetString("At_least_one_view_should_be_selected"), Text, MessageBoxButtons.OK, MessageBoxIcon.Information);
                DialogResult = DialogResult.Retry;
                return;
            }
            m_data.SelectedViews = selected;
            DialogResult = DialogResult.OK;
        }
    }
}
