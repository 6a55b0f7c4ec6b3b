// Stand-in for the host's NovelQCGeneralControl library: the QC value table and the QC image panel.
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using NovelImageInterface;
using NovelImageObjectNS;

namespace NovelQCGeneralControl
{
    /// <summary>
    /// A title over one row a template item: its label and its value.
    /// </summary>
    public class NovelQCValueTablePanel : UserControl
    {
        private readonly TextBlock m_title = new TextBlock { FontWeight = FontWeights.Bold, Margin = new Thickness(2) };
        private readonly StackPanel m_rows = new StackPanel();
        private readonly Dictionary<string, TextBlock> m_values = new Dictionary<string, TextBlock>();

        public NovelQCValueTablePanel()
        {
            m_rows.Children.Add(m_title);
            Content = m_rows;
        }

        public string QCValueTableDisplayName
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }

        /// <summary>
        /// Builds a row for each Item (Name, Label) of the template file.
        /// </summary>
        public void LoadTableDataTemplateFile(string strPath)
        {
            foreach (XElement item in XDocument.Load(strPath).Descendants("Item"))
            {
                TextBlock value = new TextBlock { Margin = new Thickness(2) };
                DockPanel row = new DockPanel();
                row.Children.Add(new TextBlock { Text = (string)item.Attribute("Label"), Width = 160, Margin = new Thickness(2) });
                row.Children.Add(value);
                m_rows.Children.Add(row);
                m_values[(string)item.Attribute("Name")] = value;
            }
        }

        public void HideValueData(string strName, bool bHide)
        {
            if (m_values.TryGetValue(strName, out TextBlock value))
                ((UIElement)value.Parent).Visibility = bHide ? Visibility.Collapsed : Visibility.Visible;
        }

        public void SetValueData(string strName, string strValue)
        {
            if (m_values.TryGetValue(strName, out TextBlock value))
                value.Text = strValue;
        }
    }

    /// <summary>
    /// A title over the first frame of each added instance, as a grey image.
    /// </summary>
    public class NovelQCImagePanel : UserControl, INovelGeneralImageViewController
    {
        private readonly TextBlock m_title = new TextBlock { Margin = new Thickness(2) };
        private readonly WrapPanel m_images = new WrapPanel();

        public NovelQCImagePanel()
        {
            DockPanel panel = new DockPanel();
            DockPanel.SetDock(m_title, Dock.Top);
            panel.Children.Add(m_title);
            panel.Children.Add(m_images);
            Content = panel;
        }

        public string ImageViewTitle
        {
            get { return m_title.Text; }
            set { m_title.Text = value; }
        }

        public INovelGeneralImageViewController ImageViewController => this;

        public void ClearImageContainers()
        {
            m_images.Children.Clear();
        }

        public void AddImageContainer(NovelInstance instance)
        {
            ushort[] pixels = instance.Frames.FirstOrDefault()?.GetPixelData<ushort>();
            if (pixels == null)
                return;
            // Grey levels scaled from 0 to the frame's largest count.
            int nMax = System.Math.Max(1, (int)pixels.Max());
            byte[] grey = pixels.Select(p => (byte)(p * 255 / nMax)).ToArray();
            BitmapSource bitmap = BitmapSource.Create(instance.Width, instance.Height, 96, 96, PixelFormats.Gray8, null, grey, instance.Width);
            m_images.Children.Add(new Image { Source = bitmap, Width = 256, Stretch = Stretch.Uniform, Margin = new Thickness(2) });
        }
    }
}
