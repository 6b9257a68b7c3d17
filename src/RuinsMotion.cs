/*
 * Animates a still piece of ruins artwork. Regions of it are cut out along polygon outlines into
 * separate bitmaps and redrawn each frame with small sine-driven offsets and rotations over a
 * background plate, with drifting leaves drawn on top. The constructor builds the plate, the
 * cut-out layers, the baked shadows and a seeded leaf set once. Draw is then called once per frame
 * with the target size and a time value. It caches a cover-fitted copy of the plate for each size
 * and reuses the same fit scale and origin as a transform, so layers positioned in artwork pixels
 * line up with it.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

/// <summary>
/// Procedural layers and overlays for the reusable ruins artwork. The
/// artwork supplies the fixed environment; vector outlines cut moving
/// layers out of it.
/// </summary>
internal sealed class RuinsMotion : IDisposable
{
    /// <summary>
    /// The plate shown behind the layers: a copy of the artwork, or the plate stretched to the
    /// artwork's size so both share one pixel space. It stays null when no artwork is given, which
    /// turns Draw into a no-op.
    /// </summary>
    private readonly Bitmap background;
    /// <summary>
    /// All six layers stay null unless a plate was supplied, and Draw tests only archer to decide
    /// whether to animate any of them.
    /// </summary>
    private readonly Layer archer;
    private readonly Layer cape;
    private readonly Layer rook;
    private readonly Layer knight;
    private readonly Layer goblin;
    private readonly Layer foreground;
    /// <summary>
    /// The plate resampled to the last target size; FitBackground rebuilds it only when that size
    /// changes.
    /// </summary>
    private Bitmap fittedBackground;
    /// <summary>
    /// Maps artwork pixels to target pixels and is always set together with fittedBackground and
    /// fitOrigin.
    /// </summary>
    private float fitScale;
    private PointF fitOrigin;

    internal RuinsMotion(Bitmap art, Bitmap plate)
    {
        if (art == null) return;
        background = plate == null ? new Bitmap(art) : new Bitmap(plate, art.Size);
        // Layers are cut from art, while shadows are painted onto the separate plate copy, so the
        // shadows never show inside the moving pieces.
        if (plate != null)
        {
            // Each outline is needed only while its Layer copies pixels, so all six paths are
            // disposed once the layers exist.
            using (GraphicsPath archerPath = Archer())
            using (GraphicsPath capePath = Cape())
            using (GraphicsPath rookPath = Rook())
            using (GraphicsPath knightPath = Knight())
            using (GraphicsPath goblinPath = Goblin())
            using (GraphicsPath foregroundPath = FixedRookForeground())
            {
                // The second argument is the pivot, in artwork pixels, that the layer is rotated
                // around.
                archer = new Layer(art, archerPath, new PointF(226f, 386f));
                cape = new Layer(art, capePath, new PointF(367f, 507f));
                rook = new Layer(art, rookPath, new PointF(645f, 580f));
                knight = new Layer(art, knightPath, new PointF(1237f, 315f));
                goblin = new Layer(art, goblinPath, new PointF(222f, 996f));
                // This layer is drawn with a zero pose, so it repaints part of the artwork fixed
                // in place over the layers drawn before it.
                foreground = new Layer(art, foregroundPath, PointF.Empty);
            }
            using (Graphics patch = Graphics.FromImage(background))
            {
                // These are soft elliptical shadows baked once into the plate; the last argument
                // is the peak alpha at each ellipse's centre.
                PaintShadow(patch, new RectangleF(808f, 932f, 279f, 37f), 155);
                PaintShadow(patch, new RectangleF(351f, 953f, 143f, 27f), 138);
                PaintShadow(patch, new RectangleF(503f, 981f, 166f, 36f), 178);
                PaintShadow(patch, new RectangleF(44f, 998f, 393f, 74f), 138);
            }
        }
        // The fixed seed makes the leaf set identical on every run.
        Random random = new Random(15083);
        Color[] tints = { Color.FromArgb(201, 125, 65), Color.FromArgb(162, 83, 48),
            Color.FromArgb(221, 162, 83) };
        // The field initializer has already created the leaves array, so this loop fills it even
        // when no plate was given.
        for (int index = 0; index < leaves.Length; index++)
        {
            // The first five leaves get a larger radius and extra speed, and DrawLeaves later
            // paints them more opaque and on top.
            bool large = index < 5;
            // Offset places a leaf along its crossing, Height is a fraction of the target height,
            // and Phase spans roughly one sine cycle; tints cycle by index.
            leaves[index] = new Leaf {
                Offset = (float)random.NextDouble(), Height = Range(random, .12f, .96f),
                Speed = Range(random, .11f, .24f) + (large ? .13f : 0f),
                Radius = large ? Range(random, 7f, 12f) : Range(random, 2.6f, 5.4f),
                Phase = Range(random, 0f, 6.28f), Tint = tints[index % tints.Length] };
        }
    }

    /// <summary>
    /// Renders one frame for a target of the given size. Every motion is a function of time, so the
    /// same time always gives the same frame.
    /// </summary>
    internal void Draw(Graphics g, Size size, double time)
    {
        if (background == null) return;
        FitBackground(size);
        g.DrawImageUnscaled(fittedBackground, 0, 0);
        // This saves the caller's state before the layout transform; the transform is undone
        // before the leaves, which use their own width-based scale.
        GraphicsState restoreLayout = g.Save();
        g.TranslateTransform(fitOrigin.X, fitOrigin.Y);
        g.ScaleTransform(fitScale, fitScale);
        // Bilinear filtering smooths the layer bitmaps, which are scaled and rotated every frame.
        g.InterpolationMode = InterpolationMode.Bilinear;
        if (archer != null)
        {
            // Each layer runs its own clock with a different rate and offset so the pieces never
            // move in step. Wave returns amount times the sine of its time.
            double archerTime = time * .82 + 1.1, capeTime = time * 2.4;
            double rookTime = time * 1.2 + .2, knightTime = time * 1.72 + 2.3;
            double goblinTime = time * 1.42 + 3.2;
            archer.Draw(g, Wave(archerTime, 1.4f), Wave(archerTime, 2.3f),
                Wave(archerTime + .4, .82f));
            // The cape's angle adds a second wave on the raw time, so its swing is at most 3.3
            // degrees and does not repeat in step with capeTime.
            cape.Draw(g, Wave(capeTime, 3.7f), Wave(capeTime + 1.5, 1.9f),
                Wave(capeTime, 2.45f) + Wave(time * .96, .85f));
            rook.Draw(g, Wave(rookTime, 1.2f), Wave(rookTime, 2.5f),
                Wave(rookTime + .8, .57f));
            // The fixed foreground goes after archer, cape and rook so it covers them, and before
            // the knight and goblin, which stay in front of it.
            foreground.Draw(g, 0, 0, 0);
            // The knight's pose is applied to g directly rather than through Layer.Draw, so the
            // eye glows drawn next follow the same shift and rotation. Its x offset stays between
            // 1.2 and 10.8.
            GraphicsState knightState = g.Save();
            knight.ApplyPose(g, 6f + Wave(knightTime, 4.8f),
                Wave(knightTime + .7, 8.8f), Wave(knightTime, .78f));
            knight.DrawSurface(g);
            DrawEyes(g, time);
            g.Restore(knightState);
            // The goblin is drawn last among the layers, so it overlaps all of them.
            goblin.Draw(g, Wave(goblinTime, 1.8f), Wave(goblinTime + .7, 2f),
                Wave(goblinTime, 1.65f) + Wave(time * 2.25, .4f));
        }
        g.Restore(restoreLayout);
        DrawLeaves(g, size, time);
    }

    /// <summary>
    /// This is a cover fit: the larger ratio fills the whole target and the overflow on the other
    /// axis is cropped evenly. For example, an 800x600 target and a 1600x1000 plate give ratios .5
    /// and .6, so the scale is .6. That draws a 960x600 image at origin (-80, 0).
    /// </summary>
    private void FitBackground(Size size)
    {
        // The cached copy, along with its scale and origin, is reused while the size is unchanged.
        if (fittedBackground != null && fittedBackground.Size == size) return;
        if (fittedBackground != null) fittedBackground.Dispose();
        fitScale = Math.Max((float)size.Width / background.Width,
            (float)size.Height / background.Height);
        float width = background.Width * fitScale, height = background.Height * fitScale;
        fitOrigin = new PointF((size.Width - width) / 2f, (size.Height - height) / 2f);
        // Draw copies this bitmap with DrawImageUnscaled each frame, so the costly bicubic
        // resample runs only once per size.
        fittedBackground = new Bitmap(size.Width, size.Height, PixelFormat.Format32bppPArgb);
        using (Graphics bg = Graphics.FromImage(fittedBackground))
        {
            bg.InterpolationMode = InterpolationMode.HighQualityBicubic;
            bg.DrawImage(background, new RectangleF(fitOrigin, new SizeF(width, height)));
        }
    }

    // Adds a polygon given as a flat list of x, y coordinates.

    private static void Add(GraphicsPath path, params int[] coordinates)
    {
        // Integer division pairs the values as x, y, so a trailing odd value is ignored.
        Point[] points = new Point[coordinates.Length / 2];
        for (int index = 0; index < points.Length; index++)
            points[index] = new Point(coordinates[index * 2], coordinates[index * 2 + 1]);
        // AddPolygon starts a new closed figure, so each call adds a separate polygon to the path.
        path.AddPolygon(points);
    }

    /// <summary>
    /// Maps NextDouble's [0, 1) range linearly onto [min, max).
    /// </summary>
    private static float Range(Random random, float min, float max) {
        return min + (max - min) * (float)random.NextDouble();
    }

    /// <summary>
    /// The result swings between -amount and +amount over a period of 2π in time.
    /// </summary>
    private static float Wave(double time, float amount) {
        return amount * (float)Math.Sin(time);
    }

    /// <summary>
    /// Fills an ellipse with a radial gradient that runs from the given alpha at the centre to
    /// fully transparent at the rim.
    /// </summary>
    private static void PaintShadow(Graphics g, RectangleF area, int opacity) {
        using (GraphicsPath path = new GraphicsPath()) {
            path.AddEllipse(area);
            using (PathGradientBrush brush = new PathGradientBrush(path)) {
                brush.CenterColor = Color.FromArgb(opacity, 17, 15, 24);
                brush.SurroundColors = new[] { Color.FromArgb(0, 17, 15, 24) };
                g.FillPath(brush, path);
            }
        }
    }

    /// <summary>
    /// The glows are drawn in whatever transform g holds, which in Draw is the knight's pose. Alpha
    /// pulses between 96 and 138, and each glow is a 48x32 ellipse centred horizontally on its
    /// value.
    /// </summary>
    private static void DrawEyes(Graphics g, double time) {
        int alpha = 96 + (int)(42 * (.5 + .5 * Math.Sin(time * 3.2)));
        foreach (int center in new[] { 1137, 1182 }) {
            using (GraphicsPath path = new GraphicsPath()) {
                path.AddEllipse(center - 24, 187, 48, 32);
                using (PathGradientBrush brush = new PathGradientBrush(path)) {
                    brush.CenterColor = Color.FromArgb(alpha, 255, 72, 44);
                    brush.SurroundColors = new[] {
                        Color.FromArgb(0, 255, 37, 16) };
                    g.FillPath(brush, path);
                }
            }
        }
    }

    /// <summary>
    /// Holds 24 leaves; indices 0 to 4 are the large ones.
    /// </summary>
    private readonly Leaf[] leaves = new Leaf[24];

    /// <summary>
    /// Leaves are drawn in target pixels after the layout transform is restored, so they stay the
    /// same relative size whatever the plate fit.
    /// </summary>
    private void DrawLeaves(Graphics g, Size size, double time)
    {
        GraphicsState restore = g.Save();
        g.SmoothingMode = SmoothingMode.AntiAlias;
        // Leaf sizes, bob height and vein width all grow in proportion to the target width.
        float scale = size.Width / 743f;
        // A shared clock with a small ±.22 surge, so all leaves speed up and slow down together
        // like a gust.
        float carry = (float)(time + .22 * Math.Sin(time * 1.2));
        // The loop runs backward, so the large leaves at the lowest indices are painted last and
        // on top.
        for (int index = leaves.Length - 1; index >= 0; index--)
        {
            Leaf leaf = leaves[index];
            float fall = leaf.Offset + carry * leaf.Speed;
            // Keeps the fractional part, so each leaf loops through [0, 1). For example, an offset
            // of .3, speed .2 and carry 4 give a fall of 1.1, which wraps to .1.
            fall -= (float)Math.Floor(fall);
            // A fall of 0 puts the leaf at 1.05 of the width, just off the right edge, and a fall
            // near 1 puts it at -.05, just off the left. Each leaf therefore crosses right to left
            // and reappears on the right.
            float x = size.Width * (1.05f - 1.1f * fall);
            // The leaf rises by .12 of the height over one crossing and bobs up and down by up to
            // 11 scaled pixels.
            float y = size.Height * (leaf.Height - .12f * fall) +
                scale * 11f * Wave(2.3 * time + leaf.Phase, 1f);
            float radius = leaf.Radius * scale;
            // Half-thickness flutters between .12 and .41 of the radius; index % 3 gives three
            // flutter rates so neighbouring leaves differ.
            float half = radius * (.12f + .29f * Math.Abs(
                (float)Math.Cos(time * (3 + (index % 3)) + leaf.Phase)));
            // Six points form a leaf pointing from its left tip at shape[0] to its right tip at
            // shape[3].
            PointF[] shape = {
                new PointF(x - radius, y + radius * .25f),
                new PointF(x - radius * .27f, y - half),
                new PointF(x + radius * .48f, y - half * .45f - radius * .14f),
                new PointF(x + radius, y - radius * .40f),
                new PointF(x + radius * .36f, y + half * .65f),
                new PointF(x - radius * .32f, y + half)
            };
            using (SolidBrush brush = new SolidBrush(Color.FromArgb(
                index < 5 ? 188 : 135, leaf.Tint))) g.FillPolygon(brush, shape);
            // The vein runs tip to tip and is never thinner than .65 pixels on small targets.
            using (Pen vein = new Pen(Color.FromArgb(126, 243, 181, 101),
                Math.Max(.65f, scale * .75f)))
                g.DrawLine(vein, shape[0], shape[3]);
        }
        g.Restore(restore);
    }

    /// <summary>
    /// Every field may be null when construction stopped early or no plate was given, so each one
    /// is checked before disposing.
    /// </summary>
    public void Dispose()
    {
        if (background != null) background.Dispose();
        if (fittedBackground != null) fittedBackground.Dispose();
        Layer[] all = { archer, cape, rook, knight, goblin, foreground };
        foreach (Layer layer in all)
            if (layer != null) layer.Dispose();
    }

    /// <summary>
    /// Copies the artwork pixels inside one outline into a tight bitmap, then redraws that bitmap
    /// at its original artwork position under an optional pose.
    /// </summary>
    private sealed class Layer : IDisposable
    {
        private readonly Bitmap surface;
        private readonly Rectangle bounds;
        private readonly PointF pivot;

        internal Layer(Bitmap artwork, GraphicsPath outline, PointF pivot)
        {
            this.pivot = pivot;
            // The outline's bounds are padded by 2 pixels to keep its anti-aliased edge, then
            // clipped to the artwork.
            bounds = Rectangle.Intersect(
                Rectangle.Inflate(Rectangle.Ceiling(outline.GetBounds()), 2, 2),
                new Rectangle(Point.Empty, artwork.Size));
            surface = new Bitmap(bounds.Width, bounds.Height,
                PixelFormat.Format32bppPArgb);
            using (Graphics g = Graphics.FromImage(surface))
            using (TextureBrush art = new TextureBrush(artwork, WrapMode.Clamp))
            {
                g.SmoothingMode = SmoothingMode.AntiAlias;
                // Shifting both the outline and the texture by the bounds origin lands the artwork
                // pixel at (x, y) on surface pixel (x - bounds.X, y - bounds.Y).
                g.TranslateTransform(-bounds.X, -bounds.Y);
                g.FillPath(art, outline);
            }
        }

        /// <summary>
        /// Shifts the layer by (x, y) and rotates it by angle degrees about its pivot. The pivot
        /// moves with the shift and stays fixed under the rotation. The calls combine with g's
        /// existing transform, and the caller must save and restore g around them.
        /// </summary>
        internal void ApplyPose(Graphics g, float x, float y, float angle)
        {
            g.TranslateTransform(pivot.X + x, pivot.Y + y);
            g.RotateTransform(angle);
            g.TranslateTransform(-pivot.X, -pivot.Y);
        }

        /// <summary>
        /// Drawing into bounds puts the cut pixels back at their artwork coordinates under the
        /// current transform.
        /// </summary>
        internal void DrawSurface(Graphics g)
        {
            g.DrawImage(surface, bounds);
        }

        /// <summary>
        /// Applies the pose within a saved state, so g is left as it was found.
        /// </summary>
        internal void Draw(Graphics g, float x, float y, float angle)
        {
            GraphicsState restore = g.Save();
            ApplyPose(g, x, y, angle);
            DrawSurface(g);
            g.Restore(restore);
        }

        public void Dispose()
        {
            surface.Dispose();
        }
    }

    /// <summary>
    /// Per-leaf constants set once in the constructor; DrawLeaves derives all motion from them and
    /// the time.
    /// </summary>
    private struct Leaf
    {
        internal float Offset;
        internal float Height;
        internal float Speed;
        internal float Radius;
        internal float Phase;
        internal Color Tint;
    }

    /// <summary>
    /// Outlines are polygons in artwork pixel coordinates. Winding fill here uses nonzero winding,
    /// not even-odd parity, to decide filled areas where the polygons overlap.
    /// </summary>
    private static GraphicsPath Archer()
    {
        GraphicsPath path = new GraphicsPath(FillMode.Winding);
        Add(path, 150, 190, 177, 183, 183, 172, 198, 161, 214, 154, 233, 154, 251, 162,
            259, 174, 270, 189, 271, 199, 264, 207, 269, 219, 270, 233, 279, 240, 290, 248,
            303, 249, 317, 246, 333, 248, 352, 243, 363, 235, 379, 237, 388, 244, 382, 255, 382, 266,
            372, 272, 355, 268, 333, 276, 316, 284, 299, 286, 280, 290, 265, 286, 259, 301,
            260, 314, 252, 327, 258, 340, 267, 353, 277, 361, 295, 393, 317, 441, 299, 442,
            269, 437, 245, 433, 215, 432, 177, 420, 147, 409, 124, 399, 129, 388, 136, 366, 147, 356,
            148, 348, 153, 342, 164, 342, 161, 331, 147, 338, 139, 328, 129, 344, 113, 336, 114, 318,
            124, 304, 105, 319, 94, 314, 88, 299, 91, 286, 103, 278, 119, 270, 108, 263, 100, 251,
            105, 240, 114, 233, 129, 228, 151, 222, 156, 211, 146, 207, 159, 199);
        Add(path, 312, 102, 317, 107, 315, 114, 307, 115, 303, 109, 302, 122, 308, 134, 321, 141,
            344, 151, 360, 166, 372, 187, 384, 194, 376, 205, 375, 214, 370, 214, 374, 220, 378, 253,
            381, 278, 386, 288, 378, 295, 375, 313, 365, 333, 351, 347, 333, 358, 319, 371, 313, 387,
            319, 391, 324, 388, 322, 382, 330, 385, 330, 393, 324, 398, 312, 397, 305, 388, 305, 375,
            313, 361, 330, 346, 350, 331, 360, 316, 367, 300, 363, 289, 370, 277, 369, 259, 367, 229,
            365, 209, 357, 202, 361, 191, 354, 174, 342, 162, 322, 152, 307, 145, 298, 136, 294, 126,
            295, 112, 300, 105);
        Add(path, 197, 238, 402, 227, 404, 222, 436, 230, 402, 239, 403, 233, 195, 245);
        Add(path, 298, 123, 299, 127, 194, 243, 314, 375, 312, 379, 190, 243);
        return path;
    }

    private static GraphicsPath Knight()
    {
        // This path uses the default fill mode and holds a single polygon.
        GraphicsPath path = new GraphicsPath();
        Add(path, 896, 282, 896, 266, 903, 252, 911, 246, 922, 241, 933, 239, 942, 242, 948, 252,
            954, 241, 935, 231, 931, 219, 924, 222, 926, 214, 941, 205, 958, 204, 974, 209, 982, 225,
            988, 235, 999, 241, 1015, 233, 1023, 231, 1029, 217, 1045, 201, 1062, 190, 1074, 184, 1091, 177,
            1098, 188, 1110, 186, 1113, 167, 1110, 151, 1114, 130, 1116, 155, 1124, 168, 1128, 153, 1131, 136,
            1139, 117, 1153, 100, 1173, 85, 1197, 78, 1184, 87, 1174, 104, 1165, 125, 1163, 138, 1173, 133,
            1187, 140, 1192, 121, 1204, 104, 1221, 91, 1259, 80, 1243, 91, 1233, 106, 1224, 126, 1232, 125,
            1227, 137, 1239, 133, 1236, 143, 1263, 136, 1288, 131, 1317, 120, 1343, 111, 1371, 96, 1398, 96,
            1423, 109, 1448, 111, 1448, 459, 1440, 459, 1423, 477, 1415, 500, 1402, 490, 1399, 479, 1408, 450,
            1413, 421, 1413, 391, 1405, 381, 1388, 373, 1374, 367, 1354, 368, 1346, 380, 1371, 393, 1385, 421,
            1390, 438, 1374, 431, 1355, 429, 1339, 433, 1328, 443, 1339, 467, 1334, 482, 1333, 506, 1333, 530,
            1332, 548, 1348, 567, 1365, 589, 1371, 613, 1369, 641, 1359, 636, 1356, 629, 1341, 629, 1328, 618,
            1318, 596, 1308, 573, 1299, 574, 1288, 548, 1279, 533, 1258, 518, 1246, 495, 1239, 478, 1222, 470,
            1208, 457, 1193, 426, 1173, 425, 1175, 447, 1180, 471, 1199, 486, 1206, 509, 1202, 542, 1189, 537,
            1183, 526, 1169, 532, 1158, 523, 1145, 507, 1138, 486, 1120, 475, 1109, 463, 1105, 449, 1088, 448,
            1071, 436, 1057, 421, 1047, 400, 1045, 377, 1050, 355, 1064, 335, 1078, 326, 1109, 322, 1127, 323,
            1110, 310, 1095, 298, 1082, 298, 1063, 291, 1048, 305, 1042, 315, 1028, 323, 1028, 310, 1031, 289,
            1021, 281, 1005, 288, 980, 305, 962, 312, 951, 306, 948, 296, 935, 307, 922, 312, 922, 323, 927,
            331, 916, 328, 911, 321, 910, 302, 916, 284, 930, 277, 938, 269, 926, 267, 909, 271, 903, 275);
        return path;
    }

    private static GraphicsPath Goblin()
    {
        GraphicsPath path = new GraphicsPath();
        Add(path, 12, 857, 40, 845, 74, 837, 70, 819, 64, 798, 69, 775, 81, 753,
            91, 744, 77, 738, 68, 724, 63, 712, 64, 702, 72, 692, 86, 685, 101, 684, 117, 691,
            126, 704, 128, 716, 126, 723, 142, 728, 160, 726, 183, 733, 202, 742, 221, 759, 230, 766,
            242, 768, 242, 760, 230, 752, 222, 741, 229, 734, 238, 738, 249, 749, 263, 761, 257, 748, 246,
            734, 244, 724, 253, 728, 267, 743, 277, 759, 281, 747, 277, 737, 275, 729, 283, 727, 293, 739,
            299, 754, 310, 759, 316, 775, 331, 786, 337, 799, 339, 812, 330, 838, 314, 860, 298, 874, 284,
            884, 290, 901, 297, 901, 307, 887, 321, 877, 334, 872, 349, 876, 362, 891, 376, 906, 385, 929,
            389, 942, 402, 940, 418, 944, 432, 953, 435, 974, 432, 990, 422, 1010, 408, 1027, 392, 1037, 368,
            1039, 338, 1036, 325, 1033, 306, 1031, 293, 1040, 301, 1053, 304, 1067, 296, 1074, 281, 1078, 244,
            1078, 227, 1072, 208, 1056, 193, 1037, 177, 1031, 161, 1034, 142, 1027, 131, 1019, 119, 1017, 121,
            1027, 110, 1029, 92, 1020, 83, 1012, 74, 1012, 65, 1026, 55, 1033, 44, 1031, 38, 1034, 24,
            1033, 13, 1027, 14, 1020, 26, 1008, 43, 1000, 51, 991, 49, 978, 54, 964, 58, 946, 65,
            928, 77, 911, 88, 906, 109, 903, 113, 896, 87, 897, 56, 884, 28, 869);
        return path;
    }

    private static GraphicsPath Cape()
    {
        // Alternate fill fills areas by even-odd parity of the outline crossings.
        GraphicsPath path = new GraphicsPath(FillMode.Alternate);
        Add(path, 7, 515, 21, 487, 44, 465, 73, 452, 95, 446, 120, 447, 149, 453, 185, 464, 217, 474,
            248, 478, 277, 476, 309, 467, 336, 456, 365, 446, 402, 432, 424, 441, 398, 477, 378, 511, 365,
            548, 354, 583, 364, 619, 377, 646, 389, 654, 399, 685, 384, 701, 369, 719, 350, 733, 324, 749, 310,
            763, 298, 762, 294, 744, 285, 728, 275, 729, 279, 749, 275, 758, 258, 733, 249, 723, 242, 727, 254,
            746, 263, 760, 248, 751, 233, 734, 228, 732, 221, 740, 231, 751, 230, 762, 218, 759, 211, 750, 186,
            735, 166, 730, 145, 726, 129, 729, 128, 714, 123, 701, 110, 690, 96, 685, 82, 686, 72, 690, 74, 676,
            91, 667, 110, 657, 102, 665, 123, 671, 140, 659, 166, 670, 182, 687, 197, 699, 216, 704, 226, 718, 234,
            708, 238, 699, 228, 693, 233, 677, 219, 670, 202, 666, 190, 656, 168, 652, 149, 647, 151, 638, 124, 641,
            107, 648, 86, 651, 74, 641, 61, 642, 68, 632, 59, 629, 44, 634, 32, 646, 25, 662, 24, 681, 16, 677,
            7, 663, 6, 649, 10, 634, 11, 613, 26, 582, 42, 551, 49, 536, 62, 524, 60, 515, 67, 502, 76, 498, 75,
            486, 62, 484, 54, 492, 44, 496, 30, 502, 22, 503);
        return path;
    }

    private static GraphicsPath Rook()
    {
        GraphicsPath path = new GraphicsPath();
        Add(path, 355, 449, 349, 429, 354, 411, 371, 396, 390, 390, 401, 370, 420, 357, 445, 353, 470,
            349, 485, 341, 503, 338, 521, 339, 533, 334, 532, 322, 526, 321, 522, 282, 527, 268, 538, 260,
            544, 269, 563, 264, 563, 250, 592, 243, 595, 258, 606, 258, 606, 240, 633, 238, 636, 259, 645, 263,
            645, 241, 658, 246, 662, 255, 664, 275, 668, 302, 663, 317, 669, 330, 663, 339, 673, 345, 670, 351, 689, 351,
            709, 358, 721, 366, 739, 366, 753, 377, 764, 373, 780, 369, 798, 370, 817, 370, 825, 359, 824, 342, 837, 330,
            835, 320, 847, 308, 855, 306, 868, 310, 870, 314, 882, 308, 891, 312, 891, 324, 887, 331, 881, 339, 881, 355,
            879, 368, 887, 370, 891, 393, 907, 388, 920, 390, 928, 400, 924, 407, 913, 411, 898, 421, 882, 422, 873, 434,
            853, 444, 844, 444, 823, 455, 806, 456, 787, 468, 757, 478, 732, 488, 712, 494, 722, 523, 727, 538, 744, 569,
            715, 588, 674, 603, 637, 606, 599, 597, 556, 594, 516, 606, 487, 609, 453, 614, 423, 603, 381, 617, 363, 612,
            358, 590, 345, 580, 343, 559, 335, 552, 333, 534, 339, 519, 352, 515, 360, 502, 351, 489, 356, 474, 367, 464);
        return path;
    }

    private static GraphicsPath FixedRookForeground()
    {
        // Winding fill uses nonzero winding to decide filled areas where this path's two polygons
        // overlap.
        GraphicsPath path = new GraphicsPath(FillMode.Winding);
        Add(path, 477, 625, 501, 604, 531, 601, 556, 605, 573, 583, 596, 576, 608, 565, 627, 551, 648,
            553, 673, 533, 695, 533, 714, 549, 733, 549, 741, 557, 742, 569, 756, 580, 783, 600, 807, 613,
            830, 632, 838, 643, 835, 655, 867, 678, 887, 659, 898, 676, 911, 703, 923, 723, 918, 740, 925, 758,
            924, 780, 932, 798, 938, 829, 946, 853, 964, 863, 979, 881, 976, 894, 985, 901, 1001, 897, 1028, 908,
            1046, 920, 1066, 941, 1071, 951, 1052, 955, 1013, 956, 973, 950, 956, 952, 921, 951, 886, 953, 853,
            949, 820, 946, 819, 926, 825, 902, 826, 888, 818, 885, 821, 868, 803, 846, 782, 824, 770, 808, 757,
            791, 747, 789, 746, 782, 751, 755, 735, 740, 728, 768, 724, 790, 717, 825, 700, 849, 689, 869, 673,
            846, 648, 839, 622, 825, 608, 810, 598, 832, 561, 820, 530, 816, 514, 835, 507, 856, 492, 878, 490,
            906, 484, 926, 482, 950, 482, 969, 446, 974, 417, 970, 384, 974, 373, 958, 362, 944, 366, 932, 353, 916,
            371, 894, 372, 875, 366, 864, 373, 850, 385, 830, 400, 810, 413, 791, 426, 779, 438, 748, 450, 723, 467,
            697, 483, 684, 471, 670, 475, 649);
        Add(path, 354, 603, 379, 597, 406, 595, 432, 590, 447, 594, 464, 604, 472, 626, 480, 628, 487, 642, 488, 655,
            481, 670, 470, 678, 449, 684, 435, 692, 420, 691, 407, 686, 401, 697, 399, 710, 412, 724, 418, 742, 430, 750,
            435, 767, 448, 781, 457, 788, 465, 808, 480, 815, 482, 826, 498, 838, 515, 846, 528, 847, 535, 836, 550, 833,
            555, 828, 573, 829, 585, 833, 589, 847, 597, 852, 605, 851, 608, 864, 624, 869, 630, 881, 640, 894, 641, 904,
            661, 903, 670, 918, 657, 932, 653, 953, 664, 967, 650, 979, 636, 981, 622, 997, 603, 1013, 585, 999, 574, 992,
            540, 997, 521, 992, 515, 982, 516, 961, 502, 947, 491, 937, 495, 926, 520, 904, 522, 878, 506, 874, 493, 878,
            485, 874, 470, 862, 465, 852, 451, 846, 444, 832, 430, 825, 428, 814, 414, 806, 413, 791, 401, 780, 402, 768,
            390, 758, 390, 743, 381, 732, 379, 716, 380, 701, 372, 690, 371, 677, 362, 666, 358, 646);
        return path;
    }
}
