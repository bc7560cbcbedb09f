// Stand-in for the Extended WPF Toolkit (Xceed.Wpf.Toolkit): the masked text box the plug-in's views use, as a plain text box.
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A text box for masked input (here without a mask).
    /// </summary>
    public class MaskedTextBox : TextBox
    {
    }
}
