using System.Drawing;
using System.Windows.Forms;

/// <summary>
/// Renderer of the tray icon's menu: the base draws the item texts; this adds the hover highlight.
/// </summary>
public class MyRenderer : ToolStripRenderer
{
    protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
    {
        if (e.Item.Selected)
        {
            e.Graphics.FillRectangle(SystemBrushes.Highlight, new Rectangle(Point.Empty, e.Item.Size));
        }
    }
}
