/*
 * Shows a list of items that the user can drag out or double-click. On first Loaded it fills the
 * list from the controller's TC_indexList, keeping only colon-separated entries whose first field
 * equals this control's Tag. A left-button press records the start point and the item under the
 * pointer. A move that passes the system drag distance with the button still held starts a copy
 * drag, carrying the item under the key "AddToCanvas" and showing a cursor built from a tag image
 * and label. GiveFeedback switches between that cursor and a "no" cursor. A double-click sends the
 * last pressed item as a request on "TopicForAddTechIndex".
 */
using I4Framework;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

namespace TechApp
{
    /// <summary>
    /// TechListBox.xaml 的互動邏輯
    /// </summary>
    public partial class TechListBox : UserControl
    {
        /// <summary>
        /// Pointer position at the last left-button press, relative to the window root; the move
        /// handler measures the drag distance from here.
        /// </summary>
        Point startPoint;
        /// <summary>
        /// Set for the length of the blocking DoDragDrop call so that moves during the drag cannot
        /// start a second drag.
        /// </summary>
        bool isDragging;
        /// <summary>
        /// Item under the pointer at the last press; a drag only starts when this is not null.
        /// </summary>
        ListBoxItem obj = null;
        /// <summary>
        /// Loaded can be raised more than once, so this flag keeps the list from being filled
        /// twice.
        /// </summary>
        bool isInitialize = false;

        private List<string> orderImgList = new List<string>();

        /// <summary>
        /// Selects what a drag carries; only 0 fills the data object and builds the drag cursor.
        /// </summary>
        int m_type = 0;

        /// <summary>
        /// Rebuilt at the start of each drag from the dragged item's label.
        /// </summary>
        System.Windows.Input.Cursor cursor_self = null;
        /// <summary>
        /// Shown while the target under the pointer does not report a Copy effect.
        /// </summary>
        System.Windows.Input.Cursor cursor_no = null;
        public TechListBox()
        {
            InitializeComponent();

            if (cursor_no == null)
            {
                // The 30x30 image from "no.png" becomes the cursor, with its hotspot at the
                // top-left corner.
                Image s = new Image();
                s.Source = Func.GetBitmapImage(this, "no.png");
                s.Height = 30;
                s.Width = 30;
                cursor_no = I4Framework.Utilities.CursorHelper.CreateCursor(s, 0, 0);
            }


        }

        private void listbox_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            startPoint = e.GetPosition(null);

            ListBox s = sender as ListBox;
            if (s != null)
            {
                // The item is only captured when Tag is set, because both the drag cursor image
                // name and the loaded items depend on Tag.
                if (this.Tag != null)
                {
                    obj = I4Framework.Utilities.TreeHelper.TryFindFromPoint<ListBoxItem>((UIElement)sender, e.GetPosition(s));
                    Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "listbox_PreviewMouseLeftButtonDown");
                }
            }
        }

        private void listbox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            Func.SystemLogger(Define.LogStatus.LOG_DEBUG, this, "listbox_MouseDoubleClick");
            // Sends whatever the preceding press captured, which is null when the press missed
            // every item.
            Func.SendMessage(this, Define.MessageType.Req, obj, "TopicForAddTechIndex");
        }

        private void listbox_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (e.LeftButton != MouseButtonState.Pressed)
            {
                // A move with the button released drops the captured item, so a later drag needs a
                // fresh press on an item.
                if (obj != null)
                {
                    obj = null;
                }
            }
            else
            {
                Point mousePos = e.GetPosition(null);
                Vector diff = startPoint - mousePos;

                if (!isDragging)
                {
                    // The drag starts once either axis passes the system threshold; for example,
                    // with a threshold of 4, a 5-pixel horizontal move starts it.
                    if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance ||
            Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
                    {
                        if (obj != null)
                        {
                            isDragging = true;
                            DataObject data = new DataObject();

                            if (m_type == 0)
                            {
                                // The drop target has to ask for the "AddToCanvas" format to get
                                // the ListBoxItem back.
                                data.SetData("AddToCanvas", obj);

                                Image i = new Image();
                                // The image name comes from Tag; for example, Tag 3 gives
                                // "tag3.png".
                                i.Source = Func.GetBitmapImage(this, "tag" + this.Tag.ToString() + ".png");
                                i.Width = 75;
                                i.Height = 25;
                                TextBlock text = new TextBlock();
                                // Items added in UserControl_Loaded carry the whole entry, which
                                // has at least three fields, so index 1 exists.
                                string[] strings = obj.Tag.ToString().Split(':');
                                text.Text = strings[1];
                                text.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                                text.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;

                                Grid grid = new Grid();
                                grid.Children.Add(i);
                                grid.Children.Add(text);

                                cursor_self = I4Framework.Utilities.CursorHelper.CreateCursor(grid, 0, 0);

                            }

                            // The feedback handler is attached only for this drag and removed
                            // afterwards, so the custom cursors only apply to drags started here.
                            GiveFeedbackEventHandler h = new GiveFeedbackEventHandler(DragSource_GiveFeedback);
                            this.GiveFeedback += h;

                            // DoDragDrop blocks until the drop or cancel, and only then does the
                            // flag reset and the handler detach.
                            DragDrop.DoDragDrop(this, data, DragDropEffects.Copy);

                            isDragging = false;
                            this.GiveFeedback -= h;
                            this.Focus();
                        }
                    }
                }
            }
        }

        void DragSource_GiveFeedback(object sender, GiveFeedbackEventArgs e)
        {
            try
            {
                // Copy is the only effect offered, so any other effect means the target under the
                // pointer refuses the drop.
                if (e.Effects == DragDropEffects.Copy)
                {
                    Mouse.SetCursor(cursor_self);
                } else {  
                    Mouse.SetCursor(cursor_no);
                }

                // Without this, WPF would replace the cursor just set with its default drag
                // cursor.
                e.UseDefaultCursors = false;
                e.Handled = true;
            }
            catch (Exception ex)
            {
                // Errors are logged with their stack trace and not rethrown, so the drag goes on.
                Func.SystemLogger(Define.LogStatus.LOG_ERROR, this, ex.StackTrace);
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (isInitialize)
            {
                return;
            }

            isInitialize = true;
            // For example, with Tag "2", the entry "2:x:y" adds an item that shows "y" and has Tag
            // "2:x:y", while "1:x:y" is skipped.
            foreach (string strIndex in TechLine.Controller.MultiMainControl.TC_indexList)
            {
                string[] strFields = strIndex.Split(':');
                if (strFields[0] == this.Tag.ToString())
                {
                    ListBoxItem item = new ListBoxItem();
                    item.Content = strFields[2];
                    item.Tag = strIndex;
                    listbox.Items.Add(item);
                }
            }
        }
    }

}
