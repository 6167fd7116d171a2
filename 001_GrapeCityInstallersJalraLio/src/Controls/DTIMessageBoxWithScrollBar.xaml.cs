/*
 * A modal WPF dialog that shows a title and a message in named text blocks inside the window and
 * builds its row of buttons at construction time from a MessageBoxButton value. Each case adds one
 * grid column per button and places the buttons by column index, taking their styles from
 * application resources. OK and Yes go through one handler that writes the log and then sets
 * DialogResult to true; if that throws, the whole application shuts down. No and Cancel set
 * DialogResult to false.
 */
using System.Windows;
using System.Windows.Controls;
using GrapeCity.Installers.JalraLio.Variables;
using System.IO.IsolatedStorage;
using System;

namespace GrapeCity.Installers.JalraLio.Controls
{
    /// <summary>
    /// Interaction logic for DTIMessageBoxWithScrollBar.xaml
    /// </summary>
    public partial class DTIMessageBoxWithScrollBar : Window
    {
        public DTIMessageBoxWithScrollBar()
        {
            this.InitializeComponent();
        }
        /// <summary>
        /// When hidescrolbar is true, both scroll bars of msgscrollviewer are hidden; the default
        /// of false keeps whatever the XAML sets. Title and Message are assigned after
        /// InitializeComponent because they write into elements that call creates.
        /// </summary>
        public DTIMessageBoxWithScrollBar(string title, string message, MessageBoxButton button, bool hidescrolbar=false)
        {
            InitializeComponent();
            if (hidescrolbar)
            {
                this.msgscrollviewer.VerticalScrollBarVisibility = ScrollBarVisibility.Hidden;
                this.msgscrollviewer.HorizontalScrollBarVisibility = ScrollBarVisibility.Hidden;
            }
            Title = title;
            Message = message;
            // Each case adds exactly as many ColumnDefinitions as buttons, so the buttons share
            // the row evenly. A value with no matching case leaves the button grid empty.
            switch (button)
            {
                case MessageBoxButton.OK:
                    // No Content is assigned to this button, unlike the OK button in the OKCancel
                    // case.
                    Button okButton = new Button();
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    okButton.HorizontalAlignment = HorizontalAlignment.Center;
                    okButton.Click += OKButton_Click;
                    okButton.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    Grid.SetColumn(okButton, 0);
                    ButtonGrid.Children.Add(okButton);
                    break;
                case MessageBoxButton.OKCancel:
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Button okButton1 = new Button();
                    okButton1.Content = "OK";
                    okButton1.HorizontalAlignment = HorizontalAlignment.Center;
                    okButton1.Click += OKButton_Click;
                    okButton1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    Grid.SetColumn(okButton1, 0);
                    ButtonGrid.Children.Add(okButton1);

                    Button cancelButton = new Button();
                    cancelButton.Content = "Cancel";
                    cancelButton.HorizontalAlignment = HorizontalAlignment.Center;
                    cancelButton.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    cancelButton.Click += CancelButton_Click;
                    Grid.SetColumn(cancelButton, 1);
                    ButtonGrid.Children.Add(cancelButton);
                    break;
                case MessageBoxButton.YesNo:
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    // Yes reuses OKButton_Click, so it also logs and yields DialogResult true.
                    // This case uses ExitButtonStyle and NoButtonStyle, where the other cases use
                    // ExitPageButtonStyle.
                    Button yesButton1 = new Button();
                    yesButton1.HorizontalAlignment = HorizontalAlignment.Center;
                    yesButton1.Click += OKButton_Click;
                    yesButton1.Style = (Style)Application.Current.Resources["ExitButtonStyle"];
                    Grid.SetColumn(yesButton1, 0);
                    ButtonGrid.Children.Add(yesButton1);

                    Button noButton = new Button();
                    noButton.HorizontalAlignment = HorizontalAlignment.Center;
                    noButton.Style = (Style)Application.Current.Resources["NoButtonStyle"];
                    // No and Cancel both make ShowDialog return false; Result tells them apart.
                    noButton.Click += NoButton_Click;
                    Grid.SetColumn(noButton, 1);
                    ButtonGrid.Children.Add(noButton);
                    break;
                case MessageBoxButton.YesNoCancel:
                    // Three columns: Yes goes in column 0, No in column 1 and Cancel in column 2.
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    ButtonGrid.ColumnDefinitions.Add(new ColumnDefinition());
                    Button yesButton2 = new Button();
                    yesButton2.Content = "YES"; 
                    yesButton2.HorizontalAlignment = HorizontalAlignment.Center;
                    yesButton2.Click += OKButton_Click;
                    yesButton2.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    Grid.SetColumn(yesButton2, 0);
                    ButtonGrid.Children.Add(yesButton2);

                    Button noButton1 = new Button();
                    noButton1.Content = "NO";
                    noButton1.HorizontalAlignment = HorizontalAlignment.Center;
                    noButton1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    noButton1.Click += NoButton_Click;
                    Grid.SetColumn(noButton1, 1);
                    ButtonGrid.Children.Add(noButton1);

                    Button cancelButton1 = new Button();
                    cancelButton1.Content = "Cancel";
                    cancelButton1.HorizontalAlignment = HorizontalAlignment.Center;
                    cancelButton1.Style = (Style)Application.Current.Resources["ExitPageButtonStyle"];
                    cancelButton1.Click += CancelButton_Click;
                    Grid.SetColumn(cancelButton1, 2);
                    ButtonGrid.Children.Add(cancelButton1);
                    break;
            }
        }
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Result is set only on the No and Cancel paths. After a true result it keeps its
            // default, MessageBoxResult.None.
            this.Result = MessageBoxResult.Cancel;
            this.DialogResult = false;
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            this.Result = MessageBoxResult.No;
            this.DialogResult = false;
        }

        /// <summary>
        /// Global.WriteLog runs before the dialog closes. An exception from it, or from setting
        /// DialogResult, shuts the application down instead of returning true to the caller.
        /// </summary>
        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Global.WriteLog();
                this.DialogResult = true;
            }
            catch (Exception)
            {
                Application.Current.Shutdown();
            }
        }

        #region Properties

        /// <summary>
        /// No or Cancel once one of them is clicked, so a caller can tell the two false results
        /// apart.
        /// </summary>
        public MessageBoxResult Result { get; private set; }

        /// <summary>
        /// The new modifier hides Window.Title, so this property writes the MessageBoxTitle text
        /// block and not the window caption. Code that assigns Title through a Window reference
        /// still sets the caption.
        /// </summary>
        public new string Title
        {
            get { return this.MessageBoxTitle.Text; }
            set { this.MessageBoxTitle.Text = value; }
        }

        /// <summary>
        /// Reads and writes the MessageBoxMessage text block directly; nothing else stores the
        /// message.
        /// </summary>
        public string Message
        {
            get { return this.MessageBoxMessage.Text; }
            set { this.MessageBoxMessage.Text = value; }
        }

        #endregion
    }
}
