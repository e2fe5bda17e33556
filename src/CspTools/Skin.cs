using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CspTools
{
    /// <summary>
    /// 背景窗口：无边框，与主窗口同样大小，在主窗口后面显示登录器的背景图，并随主窗口移动
    /// </summary>
    public class Skin : Form
    {
        public Skin(Form main)
        {
            this.FormBorderStyle = FormBorderStyle.None;
            this.StartPosition = FormStartPosition.Manual;
            this.ShowInTaskbar = false;
            this.Size = main.Size;
            this.BackgroundImage = Image.FromFile(Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "Resource", "bg.png"));
            this.BackgroundImageLayout = ImageLayout.Stretch;
            // 主窗口归背景窗口所有，始终在它前面
            main.Owner = this;
            // Only moves are followed. If the main window is resized later, this window keeps the
            // size it was given here.
            main.LocationChanged += (sender, e) => this.Location = main.Location;
        }
    }
}
