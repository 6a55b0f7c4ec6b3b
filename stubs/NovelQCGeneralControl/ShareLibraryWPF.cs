// Stand-in for the ShareLibraryWPF library: the common text style of the host's panels.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ShareLibraryWPF
{
    public static class StyleChange
    {
        /// <summary>
        /// Gives every TextBlock in the element's logical tree the common text style.
        /// </summary>
        public static void TextTextBlock(DependencyObject element)
        {
            if (element is TextBlock textBlock)
            {
                textBlock.FontFamily = new FontFamily("Microsoft YaHei");
                textBlock.FontSize = 14;
            }
            foreach (object child in LogicalTreeHelper.GetChildren(element))
            {
                if (child is DependencyObject childElement)
                    TextTextBlock(childElement);
            }
        }
    }
}
