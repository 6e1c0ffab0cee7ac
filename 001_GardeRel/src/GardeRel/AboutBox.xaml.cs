using System;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using GardeRel;
using Language;

namespace GardeRel
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml
    /// </summary>
    public partial class AboutBox : Window
    {
        public String BrandName
        {
            get
            {
                var attr = (AssemblyCopyrightAttribute)Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute));
                if (this.Tag != null)
                {
                    return this.Tag.ToString() + " " + attr.Copyright;
                }
                else
                {
                    return attr.Copyright;
                }
            }
        }

        public String TechnoCenterVersion
        {
            get
            {
                Version v = Assembly.GetExecutingAssembly().GetName().Version;
                return "Version " + v.ToString(3);
            }
        }
        
        

        public AboutBox()
        {
            InitializeComponent();
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }



        private void AboutControledControl_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Leaving Handled false lets the bring-into-view request keep routing to ancestor
            // elements.
            e.Handled = false;
        }

    }
}
