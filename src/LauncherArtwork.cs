/*
 * Loads shared palette colors and embedded images, and uses them in three owner-drawn controls.
 * LauncherArtwork loads two manifest images once and hands them to RuinsMotion. It then repaints
 * on a timer while visible, drawing a motion frame at the elapsed time and a dark gradient along
 * the top. LauncherButton tracks hover and pressed state from mouse events and paints a rounded
 * gradient face whose colors depend on enabled, primary and hover. LauncherMeter clamps a
 * percentage and fills a proportional gradient bar.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Reflection;
using System.Windows.Forms;

internal static class LauncherSkin
{
    internal static readonly Color Panel = Color.FromArgb(16, 23, 23);
    internal static readonly Color Field = Color.FromArgb(27, 36, 34);
    internal static readonly Color Ink = Color.FromArgb(248, 238, 213);
    internal static readonly Color Muted = Color.FromArgb(177, 184, 169);
    internal static readonly Color Gold = Color.FromArgb(233, 189, 111);
    internal static readonly Color Line = Color.FromArgb(82, 73, 50);

    /// <summary>
    /// Returns null when no manifest resource has this name. Otherwise it copies the decoded image
    /// into a new Bitmap, so the result stays usable after the using blocks dispose the stream and
    /// the source image. The caller owns the returned bitmap.
    /// </summary>
    internal static Bitmap Artwork(string resource)
    {
        using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resource))
        {
            if (stream == null)
            {
                return null;
            }
            using (Image source = Image.FromStream(stream))
            {
                return new Bitmap(source);
            }
        }
    }
}

internal sealed class LauncherArtwork : Panel
{
    private readonly RuinsMotion motion;
    /// <summary>
    /// 42 ms is about 24 ticks per second, and each tick only requests a repaint.
    /// </summary>
    private readonly Timer clock = new Timer { Interval = 42 };
    /// <summary>
    /// Started at construction and never stopped, so animation time keeps advancing while the timer
    /// is disabled.
    /// </summary>
    private readonly Stopwatch elapsed = Stopwatch.StartNew();

    internal LauncherArtwork()
    {
        DoubleBuffered = true;
        BackColor = LauncherSkin.Panel;
        // Either bitmap may be null if its resource is missing. Both are disposed as soon as the
        // RuinsMotion constructor returns, so anything it needs from them must be taken during
        // construction.
        using (Bitmap hero = LauncherSkin.Artwork("Crowbound.Hero"))
        using (Bitmap heroPlate = LauncherSkin.Artwork("Crowbound.HeroPlate"))
        {
            motion = new RuinsMotion(hero, heroPlate);
        }
        // Skips repaints while hidden, detached from a form, or minimized, so no frames are drawn
        // that nobody can see.
        clock.Tick += delegate
        {
            Form form = FindForm();
            if (Visible && form != null && form.WindowState != FormWindowState.Minimized)
            {
                Invalidate();
            }
        };
    }

    protected override void OnVisibleChanged(EventArgs e)
    {
        base.OnVisibleChanged(e);
        // Keeps a visibility change during teardown from re-enabling a timer that Dispose is
        // releasing.
        if (!Disposing)
        {
            // Nothing else starts the timer, so animation begins when the control is first shown.
            clock.Enabled = Visible;
        }
    }

    /// <summary>
    /// All drawing happens here instead of OnPaint. A zero dimension would hand the gradient brush
    /// an empty rectangle, which GDI+ rejects, so painting stops after the clear.
    /// </summary>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
        e.Graphics.Clear(BackColor);
        if (Width == 0 || Height == 0)
        {
            return;
        }
        motion.Draw(e.Graphics, ClientSize, elapsed.Elapsed.TotalSeconds);
        // Soften the title overlap without reducing the art into a flat overlay.
        Rectangle topShade = new Rectangle(0, 0, Width, 86);
        // A 90-degree angle runs top to bottom: near-black at alpha 176 at y=0, fading to
        // transparent at y=86.
        using (LinearGradientBrush shade = new LinearGradientBrush(topShade,
            Color.FromArgb(176, 7, 11, 10), Color.Transparent, 90f))
        {
            e.Graphics.FillRectangle(shade, topShade);
        }
    }

    protected override void Dispose(bool disposing)
    {
        // The timer and the motion object are owned here and released only on explicit disposal.
        if (disposing)
        {
            clock.Dispose();
            motion.Dispose();
        }
        base.Dispose(disposing);
    }
}

internal sealed class LauncherButton : Button
{
    private readonly bool primary;
    private bool hover;
    private bool pressed;

    internal LauncherButton(bool primary)
    {
        // Primary buttons get the green face, gold stroke, glow and top highlight.
        this.primary = primary;
        FlatStyle = FlatStyle.Flat;
        FlatAppearance.BorderSize = 0;
        Cursor = Cursors.Hand;
        SetStyle(ControlStyles.UserPaint | ControlStyles.OptimizedDoubleBuffer, true);
    }

    protected override void OnMouseEnter(EventArgs e)
    {
        hover = true;
        Invalidate();
        base.OnMouseEnter(e);
    }

    protected override void OnMouseLeave(EventArgs e)
    {
        hover = false;
        pressed = false;
        Invalidate();
        base.OnMouseLeave(e);
    }

    protected override void OnMouseDown(MouseEventArgs e)
    {
        // Only the left button counts as a press; any other button clears the pressed look.
        pressed = e.Button == MouseButtons.Left;
        Invalidate();
        base.OnMouseDown(e);
    }

    protected override void OnMouseUp(MouseEventArgs e)
    {
        pressed = false;
        Invalidate();
        base.OnMouseUp(e);
    }

    protected override void OnEnabledChanged(EventArgs e)
    {
        Invalidate();
        base.OnEnabledChanged(e);
    }

    protected override void OnGotFocus(EventArgs e)
    {
        Invalidate();
        base.OnGotFocus(e);
    }

    protected override void OnLostFocus(EventArgs e)
    {
        Invalidate();
        base.OnLostFocus(e);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        Graphics graphics = e.Graphics;
        graphics.Clear(BackColor);
        graphics.SmoothingMode = SmoothingMode.AntiAlias;
        // Pixel rounding plus the one-pixel border can otherwise clip the
        // opposite edge and leave the title-case label on a truncated face.
        Rectangle bounds = new Rectangle(2, 2, Width - 5, Height - 5);
        // A 16×16 button gives an 11×11 face, so nothing is drawn, not even the label.
        if (bounds.Width < 12 || bounds.Height < 12)
        {
            return;
        }
        Color stroke;
        Color start;
        Color end;
        // Disabled styling wins over primary, hover and pressed.
        if (!Enabled)
        {
            start = Color.FromArgb(50, 56, 48);
            end = Color.FromArgb(35, 43, 37);
            stroke = LauncherSkin.Line;
        }
        else if (primary)
        {
            start = hover ? Color.FromArgb(96, 142, 82) : Color.FromArgb(63, 120, 76);
            // Pressing only darkens the bottom of the gradient, and only on primary buttons.
            end = pressed ? Color.FromArgb(22, 49, 30) : Color.FromArgb(25, 59, 41);
            stroke = hover ? Color.FromArgb(255, 221, 142) : LauncherSkin.Gold;
        }
        else
        {
            start = hover ? Color.FromArgb(53, 61, 49) : Color.FromArgb(31, 41, 37);
            end = Color.FromArgb(24, 33, 30);
            stroke = hover ? LauncherSkin.Gold : LauncherSkin.Line;
        }
        using (GraphicsPath path = Round(bounds, 5))
        using (LinearGradientBrush brush = new LinearGradientBrush(bounds, start, end, 90f))
        using (Pen border = new Pen(stroke, 1f))
        {
            graphics.FillPath(brush, path);
            // The 3 px glow is drawn before the 1 px border so the border stays crisp on top.
            if (primary && Enabled)
            {
                using (Pen glow = new Pen(Color.FromArgb(70, 229, 196, 117), 3f))
                {
                    graphics.DrawPath(glow, path);
                }
                using (Pen topLight = new Pen(Color.FromArgb(135, 231, 219, 164), 1f))
                {
                    // Highlight sits 3 px below the face top, inset 8 px from each side.
                    graphics.DrawLine(topLight, bounds.Left + 8, bounds.Top + 3, bounds.Right - 8, bounds.Top + 3);
                }
            }
            graphics.DrawPath(border, path);
        }
        Color labelColor = Enabled ? LauncherSkin.Ink : Color.FromArgb(158, 161, 142);
        TextRenderer.DrawText(graphics, Text, Font, bounds, labelColor,
            TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter);
        if (Focused && ShowFocusCues)
        {
            // Drawn 5 px inside the face so it does not touch the rounded border.
            ControlPaint.DrawFocusRectangle(graphics, Rectangle.Inflate(bounds, -5, -5), labelColor, BackColor);
        }
    }

    /// <summary>
    /// Adds four quarter arcs clockwise from the top-left corner. CloseFigure joins them with
    /// straight edges. Radius 5 needs 10 px corner boxes, which the 12 px minimum face always fits.
    /// </summary>
    private static GraphicsPath Round(Rectangle bounds, int radius)
    {
        int diameter = radius * 2;
        GraphicsPath path = new GraphicsPath();
        path.AddArc(bounds.Left, bounds.Top, diameter, diameter, 180f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Top, diameter, diameter, 270f, 90f);
        path.AddArc(bounds.Right - diameter, bounds.Bottom - diameter, diameter, diameter, 0f, 90f);
        path.AddArc(bounds.Left, bounds.Bottom - diameter, diameter, diameter, 90f, 90f);
        path.CloseFigure();
        return path;
    }
}

internal sealed class LauncherMeter : Control
{
    private int percent;

    internal LauncherMeter()
    {
        DoubleBuffered = true;
        AccessibleName = "Progresso do download";
    }

    internal void SetPercent(int value)
    {
        // Out-of-range input is clamped, so -20 becomes 0 and 150 becomes 100.
        percent = Math.Max(0, Math.Min(100, value));
        AccessibleDescription = percent + "%";
        Invalidate();
    }

    protected override void OnPaint(PaintEventArgs e)
    {
        e.Graphics.Clear(Color.FromArgb(35, 46, 42));
        // Multiplies in long so large widths cannot overflow: width 300 at 45% gives a 135 px
        // fill. At 0% the fill is empty and only the background is cleared.
        Rectangle fill = new Rectangle(0, 0, (int)((long)Width * percent / 100), Height);
        if (fill.Width == 0 || fill.Height == 0)
        {
            return;
        }
        using (LinearGradientBrush brush = new LinearGradientBrush(fill,
            Color.FromArgb(246, 208, 132), Color.FromArgb(137, 104, 56), 90f))
        {
            e.Graphics.FillRectangle(brush, fill);
        }
    }
}
