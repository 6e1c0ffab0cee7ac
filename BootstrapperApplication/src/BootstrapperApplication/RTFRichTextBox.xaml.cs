/*
 * Shows an RTF file in a RichTextBox. Setting FileName, directly or through the FileName
 * dependency property, reads the whole file as text and loads it into the box's current selection.
 * A missing file leaves the content as it is.
 */
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace BootstrapperApplication
{
    /// <summary>
    /// Interaction logic for RTFRichTextBox.xaml
    /// </summary>
    public partial class RTFRichTextBox : UserControl
    {
        public static readonly DependencyProperty FileNameProperty =
            DependencyProperty.Register("FileName", typeof (string), typeof (RTFRichTextBox),
                                        new FrameworkPropertyMetadata(null,
                                                                      null,
                                                                      new CoerceValueCallback(
                                                                          OnFileNamePropertyChanged)));

        /// <summary>
        /// Registered as the coerce callback, so every value set on the dependency property is
        /// passed on to the CLR FileName setter, which reloads the file. The dependency property
        /// itself is coerced to null.
        /// </summary>
        private static object OnFileNamePropertyChanged(DependencyObject d, object baseValue)
        {
            RTFRichTextBox rtfrbTemp = d as RTFRichTextBox;
            rtfrbTemp.FileName = (string) baseValue;
            return null;
        }

        private string _FileName;

        public string FileName
        {
            get
            {
                return _FileName;
            }
            set
            {
                _FileName = value;
                LoadFile();
            }
        }

        public RTFRichTextBox()
        {
            this.InitializeComponent();
            // FileName is still null here, and File.Exists returns false for null, so nothing
            // loads until a name is set.
            LoadFile();
        }

        private string ReadFile()
        {
            if (File.Exists(FileName))
            {
                return File.ReadAllText(FileName);
            }
            return null;
        }

        private void LoadFile()
        {
            string rtf = this.ReadFile();

            if (rtf != null)
            {
                // The text is turned back into bytes with the system default code page before the
                // RTF parser reads it.
                MemoryStream stream = new MemoryStream(Encoding.Default.GetBytes(rtf));
                RichTextBox.Selection.Load(stream, DataFormats.Rtf);
            }
        }
    }
}
