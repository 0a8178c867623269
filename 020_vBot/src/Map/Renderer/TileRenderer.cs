/*
 * Builds small square icon bitmaps for map tile and action types, one drawing per RenderOption
 * value. RenderTile gets the edge length from GetTileVariant, sets smoothing according to whether
 * the type is a pixel-art land tile, and passes the Graphics to DrawIcon, which calls one drawing
 * routine per type. Each routine paints layers from back to front, so each later fill covers part
 * of the earlier ones. They share helpers for stepped squares, corner-cut octagon paths, tapered
 * markers and packed RGB colors, and take most colors and coordinates from Constants.chh and
 * Constants.chj calls instead of literals.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;

namespace Map.Renderer
{
    static partial class TileRenderer
    {
        #region Name Constants
        /// <summary>
        /// The value 8 matches the default edge length returned by GetTileVariant and the full 0..7
        /// pixel extent painted by DrawTrafficlight.
        /// </summary>
        private const int TileSize = 8;
        private const int IconSize = 12;
        private const int Icon2X = 16;
        private const int Icon3X = 32;
        #endregion

        /// <summary>
        /// Returns a new bitmap that the caller owns and must dispose; the Graphics is disposed
        /// before returning, so all drawing is finished by then.
        /// </summary>
        public static Bitmap RenderTile(RenderOption type)
        {
            int size = GetTileVariant(type);
            // Pixels of a new 32bpp ARGB bitmap start fully transparent, so any area the drawing
            // routines do not paint stays see-through, and a type DrawIcon does not handle yields
            // an empty icon.
            Bitmap bmp = new Bitmap(size, size, PixelFormat.Format32bppArgb);

            using (Graphics g = Graphics.FromImage(bmp))
            {
                // Land-style tiles are drawn with whole-pixel rectangles on an 8-pixel grid, and
                // antialiasing would blur their edges into half-tone pixels; the vector-drawn
                // icons need smoothing and a half-pixel offset so their diagonal edges look clean.
                if (IsSmallLandOrCave(type))
                {
                    g.SmoothingMode = SmoothingMode.None;
                }
                else
                {
                    g.SmoothingMode = SmoothingMode.AntiAlias;
                    g.PixelOffsetMode = PixelOffsetMode.HighQuality;
                }

                DrawIcon(g, type);
            }

            return bmp;
        }

        /// <summary>
        /// Edge length in pixels of the bitmap for a type: FIGHT, USE and USE_ON get 16, OCEAN,
        /// USE_WITH and WAYPOINT_CAVEBOT take theirs from Constants.chh, and every other value,
        /// including NONE and the land tiles, gets 8.
        /// </summary>
        public static int GetTileVariant(RenderOption type)
        {
            return type switch
            {
                RenderOption.OCEAN => Constants.chh(51),
                RenderOption.FIGHT or
                RenderOption.USE or
                RenderOption.USE_ON => 16,
                RenderOption.USE_WITH or
                RenderOption.WAYPOINT_CAVEBOT => Constants.chh(90),
                _ => 8,
            };
        }

        /// <summary>
        /// Depends on RenderOption's declared values: a type passes when its underlying value lies
        /// between zero and ZONE's value. Casting both sides to uint makes any negative value wrap
        /// to a large number, so negative values fail the test instead of passing.
        /// </summary>
        private static bool IsSmallLandOrCave(RenderOption type)
        {
            return (uint)type <= (uint)RenderOption.ZONE;
        }

        /// <summary>
        /// Values with no case draw nothing. The case list must stay in step with GetTileVariant,
        /// because each routine assumes the bitmap size it was given there.
        /// </summary>
        private static void DrawIcon(Graphics g, RenderOption type)
        {
            switch (type)
            {
                case RenderOption.NONE:
                    DrawNone(g);
                    break;
                // LAND, CAVE and BEACH share one layered shape and differ only in the three colors
                // passed.
                case RenderOption.LAND:
                    DrawLand(g, FromRgb(Constants.chh(97)), FromRgb(Constants.chh(98)), FromRgb(Constants.chh(99)));
                    break;
                case RenderOption.CAVE:
                    DrawLand(g, FromRgb(Constants.chh(100)), FromRgb(Constants.chh(101)), FromRgb(Constants.chh(102)));
                    break;
                case RenderOption.BEACH:
                    DrawLand(g, FromRgb(Constants.chh(103)), FromRgb(Constants.chh(104)), FromRgb(Constants.chh(105)));
                    break;
                case RenderOption.OCEAN:
                    DrawOcean(g);
                    break;
                // FLAGS and ZONE share the four-layer shape and differ only in their colors;
                // DrawWaypoint reuses the ZONE color arguments.
                case RenderOption.FLAGS:
                    DrawTrafficlight(g, FromRgb(Constants.chh(106)), FromRgb(Constants.chh(107)), FromRgb(Constants.chh(108)), FromRgb(Constants.chh(109)));
                    break;
                case RenderOption.ZONE:
                    DrawTrafficlight(g, FromRgb(Constants.chh(110)), FromRgb(Constants.chh(111)), FromRgb(Constants.chh(112)), FromRgb(Constants.chh(113)));
                    break;
                case RenderOption.FIGHT:
                    DrawFight(g);
                    break;
                case RenderOption.USE:
                    DrawUse(g);
                    break;
                case RenderOption.USE_ON:
                    DrawUseOn(g);
                    break;
                case RenderOption.USE_WITH:
                    DrawUseWith(g);
                    break;
                case RenderOption.WAYPOINT_CAVEBOT:
                    DrawWaypoint(g);
                    break;
            }
        }

        /// <summary>
        /// Paints three nested layers centred in an 8-pixel tile: a 6-pixel square at (1,1) with
        /// stepped corners covering pixels 1..6, then a 4x4 fill over pixels 2..5, then a 2x2
        /// highlight over pixels 3..4. The one-pixel ring left around the edge stays transparent.
        /// </summary>
        private static void DrawLand(Graphics g, Color frameColor, Color fillColor, Color lightColor)
        {
            using (SolidBrush frame = new SolidBrush(frameColor))
            {
                FillRoundedSquare(g, frame, 1, 1, 6, 1);
            }

            using (SolidBrush fill = new SolidBrush(fillColor))
            {
                g.FillRectangle(fill, 2, 2, 4, 4);
            }

            using (SolidBrush light = new SolidBrush(lightColor))
            {
                g.FillRectangle(light, 3, 3, 2, 2);
            }
        }

        /// <summary>
        /// Same nesting as DrawLand with one more outer layer: an 8-pixel stepped square at (0,0)
        /// with a two-step corner fills the whole tile except its corner staircase, and the 6, 4
        /// and 2 pixel layers follow inside it.
        /// </summary>
        private static void DrawTrafficlight(Graphics g, Color frameColor, Color lightColor, Color darkShadow, Color lightShadow)
        {
            using (SolidBrush metalDark = new SolidBrush(frameColor))
            {
                FillRoundedSquare(g, metalDark, 0, 0, 8, 2);
            }

            using (SolidBrush metalLight = new SolidBrush(lightColor))
            {
                FillRoundedSquare(g, metalLight, 1, 1, 6, 1);
            }

            using (SolidBrush capDark = new SolidBrush(darkShadow))
            {
                g.FillRectangle(capDark, 2, 2, 4, 4);
            }

            using (SolidBrush capLight = new SolidBrush(lightShadow))
            {
                g.FillRectangle(capLight, 3, 3, 2, 2);
            }
        }

        /// <summary>
        /// Four layers, each starting one pixel further in: the outer rounded square's size comes
        /// from Constants.chh, then a 7-pixel square at (2,2), a 5-pixel square at (3,3), and a 3x3
        /// center at (4,4).
        /// </summary>
        private static void DrawOcean(Graphics g)
        {
            using (SolidBrush outer = new SolidBrush(FromRgb(Constants.chh(120))))
            {
                FillRoundedSquare(g, outer, 1, 1, Constants.chh(48), 2);
            }

            using (SolidBrush middle = new SolidBrush(FromRgb(Constants.chh(121))))
            {
                FillRoundedSquare(g, middle, 2, 2, 7, 1);
            }

            using (SolidBrush inner = new SolidBrush(FromRgb(Constants.chh(122))))
            {
                FillRoundedSquare(g, inner, 3, 3, 5, 1);
            }

            using (SolidBrush center = new SolidBrush(FromRgb(Constants.chh(123))))
            {
                g.FillRectangle(center, 4, 4, 3, 3);
            }
        }

        /// <summary>
        /// A gradient-filled triangle with a round-joined outline, then a four-point shape with a
        /// solid fill and outline, then a third four-point shape painted over both without an
        /// outline.
        /// </summary>
        private static void DrawFight(Graphics g)
        {
            PointF[] shape1 = new PointF[]
            {
                new PointF(Constants.chj(13), Constants.chj(6)),
                new PointF(Constants.chj(49), Constants.chj(6)),
                new PointF(Constants.chj(3), Constants.chj(19))
            };

            using (LinearGradientBrush gradient = new LinearGradientBrush(
                new RectangleF(Constants.chj(7), Constants.chj(20), Constants.chj(50), Constants.chj(21)),
                FromRgb(Constants.chh(124)),
                FromRgb(Constants.chh(125)),
                Constants.chj(51)))
            {
                // TileFlipXY mirrors the gradient outside its rectangle instead of repeating it
                // with a hard seam, so parts of the shape beyond the gradient bounds still shade
                // smoothly; the other gradient brushes here use the same setting.
                gradient.WrapMode = WrapMode.TileFlipXY;
                g.FillPolygon(gradient, shape1);
            }

            using (Pen pen1 = new Pen(FromRgb(Constants.chh(126)), Constants.chj(7)))
            {
                // Round joins keep thick outlines from ending in sharp points at the polygon
                // corners.
                pen1.LineJoin = LineJoin.Round;
                g.DrawPolygon(pen1, shape1);
            }

            PointF[] shape2 = new PointF[]
            {
                new PointF(Constants.chj(3), Constants.chj(28)),
                new PointF(Constants.chj(52), Constants.chj(53)),
                new PointF(Constants.chj(3), Constants.chj(54)),
                new PointF(Constants.chj(10), Constants.chj(53))
            };

            using (SolidBrush brush1 = new SolidBrush(FromRgb(Constants.chh(127))))
            {
                g.FillPolygon(brush1, shape2);
            }

            using (Pen pen2 = new Pen(FromRgb(Constants.chh(128)), Constants.chj(7)))
            {
                pen2.LineJoin = LineJoin.Round;
                g.DrawPolygon(pen2, shape2);
            }

            using (SolidBrush brush2 = new SolidBrush(FromRgb(Constants.chh(129))))
            {
                g.FillPolygon(brush2, new PointF[]
                {
                    new PointF(Constants.chj(3), Constants.chj(8)),
                    new PointF(Constants.chj(33), Constants.chj(53)),
                    new PointF(Constants.chj(3), Constants.chj(20)),
                    new PointF(Constants.chj(41), Constants.chj(53))
                });
            }
        }

        /// <summary>
        /// Stacks a solid outer ellipse, a shadow ellipse and a gradient ellipse, then paints an
        /// eight-point polygon on top.
        /// </summary>
        private static void DrawUse(Graphics g)
        {
            RectangleF outerCircle = new RectangleF(Constants.chj(28), Constants.chj(28), Constants.chj(19), Constants.chj(19));
            using (SolidBrush outer = new SolidBrush(FromRgb(Constants.chh(130))))
            {
                g.FillEllipse(outer, outerCircle);
            }

            using (SolidBrush shadow = new SolidBrush(FromRgb(Constants.chh(116))))
            {
                g.FillEllipse(shadow, Constants.chj(13), Constants.chj(13), Constants.chj(18), Constants.chj(18));
            }

            using (LinearGradientBrush gradient = new LinearGradientBrush(
                new RectangleF(Constants.chj(8), Constants.chj(8), Constants.chj(18), Constants.chj(18)),
                FromRgb(Constants.chh(131)),
                FromRgb(Constants.chh(132)),
                Constants.chj(51)))
            {
                gradient.WrapMode = WrapMode.TileFlipXY;
                g.FillEllipse(gradient, Constants.chj(15), Constants.chj(15), Constants.chj(21), Constants.chj(21));
            }

            // SystemColors.Highlight follows the operating system's color settings, so unlike the
            // other layers this one can look different from machine to machine.
            using (SolidBrush highlight = new SolidBrush(SystemColors.Highlight))
            {
                g.FillPolygon(highlight, new PointF[]
                {
                    new PointF(Constants.chj(54), Constants.chj(55)),
                    new PointF(Constants.chj(56), Constants.chj(57)),
                    new PointF(Constants.chj(58), Constants.chj(54)),
                    new PointF(Constants.chj(56), Constants.chj(56)),
                    new PointF(Constants.chj(54), Constants.chj(58)),
                    new PointF(Constants.chj(57), Constants.chj(56)),
                    new PointF(Constants.chj(55), Constants.chj(54)),
                    new PointF(Constants.chj(57), Constants.chj(57))
                });
            }
        }

        /// <summary>
        /// Draws a tapered marker, then a corner-cut gradient shape outlined in the marker's
        /// outline color, then a rectangle filled and outlined with the same bounds, then two
        /// four-point shapes on top. outlineColor is kept in a local so every outline in this icon
        /// matches.
        /// </summary>
        private static void DrawUseOn(Graphics g)
        {
            Color outlineColor = FromRgb(Constants.chh(133));
            DrawMarker(g, Constants.chj(21), Constants.chj(7), Constants.chj(20), Constants.chj(7), Constants.chj(15), outlineColor, FromRgb(Constants.chh(134)), FromRgb(Constants.chh(135)));

            using (GraphicsPath path = CreateRoundedPolygonPath(Constants.chj(53), Constants.chj(20), Constants.chj(33), Constants.chj(13)))
            {
                using (LinearGradientBrush gradient = new LinearGradientBrush(
                    new RectangleF(Constants.chj(11), Constants.chj(10), Constants.chj(18), Constants.chj(18)),
                    FromRgb(Constants.chh(136)),
                    FromRgb(Constants.chh(137)),
                    Constants.chj(51)))
                {
                    gradient.WrapMode = WrapMode.TileFlipXY;
                    g.FillPath(gradient, path);
                }

                using (Pen outlinePen = new Pen(outlineColor, Constants.chj(7)))
                {
                    outlinePen.LineJoin = LineJoin.Round;
                    g.DrawPath(outlinePen, path);
                }
            }

            using (SolidBrush brush1 = new SolidBrush(FromRgb(Constants.chh(135))))
            {
                g.FillRectangle(brush1, Constants.chj(20), Constants.chj(59), Constants.chj(41), Constants.chj(13));
            }

            using (Pen pen1 = new Pen(outlineColor, Constants.chj(7)))
            {
                // Drawn after the fill with the same bounds, so the border sits over the
                // rectangle's edge.
                g.DrawRectangle(pen1, Constants.chj(20), Constants.chj(59), Constants.chj(41), Constants.chj(13));
            }

            PointF[] shape = new PointF[]
            {
                new PointF(Constants.chj(21), Constants.chj(41)),
                new PointF(Constants.chj(52), Constants.chj(60)),
                new PointF(Constants.chj(21), Constants.chj(61)),
                new PointF(Constants.chj(6), Constants.chj(60))
            };

            using (SolidBrush brush2 = new SolidBrush(FromRgb(Constants.chh(138))))
            {
                g.FillPolygon(brush2, shape);
            }

            using (SolidBrush brush3 = new SolidBrush(FromRgb(Constants.chh(109))))
            {
                g.FillPolygon(brush3, new PointF[]
                {
                    new PointF(Constants.chj(21), Constants.chj(3)),
                    new PointF(Constants.chj(33), Constants.chj(60)),
                    new PointF(Constants.chj(21), Constants.chj(62)),
                    new PointF(Constants.chj(14), Constants.chj(60))
                });
            }
        }

        /// <summary>
        /// Draws a tapered marker, then five filled ellipses in order; the first uses the outline
        /// color and each later one paints over part of the earlier ones.
        /// </summary>
        private static void DrawUseWith(Graphics g)
        {
            Color outlineColor = FromRgb(Constants.chh(133));
            DrawMarker(g, Constants.chj(63), Constants.chj(41), Constants.chj(64), Constants.chj(13), Constants.chj(9), outlineColor, FromRgb(Constants.chh(134)), FromRgb(Constants.chh(139)));

            using (SolidBrush circle1 = new SolidBrush(outlineColor))
            {
                g.FillEllipse(circle1, Constants.chj(18), Constants.chj(65), Constants.chj(19), Constants.chj(19));
            }

            using (SolidBrush circle2 = new SolidBrush(FromRgb(Constants.chh(140))))
            {
                g.FillEllipse(circle2, Constants.chj(66), Constants.chj(67), Constants.chj(52), Constants.chj(52));
            }

            using (SolidBrush circle3 = new SolidBrush(FromRgb(Constants.chh(141))))
            {
                g.FillEllipse(circle3, Constants.chj(68), Constants.chj(69), Constants.chj(60), Constants.chj(60));
            }

            using (SolidBrush circle4 = new SolidBrush(FromRgb(Constants.chh(142))))
            {
                g.FillEllipse(circle4, Constants.chj(50), Constants.chj(70), Constants.chj(41), Constants.chj(41));
            }

            using (SolidBrush circle5 = new SolidBrush(FromRgb(Constants.chh(143))))
            {
                g.FillEllipse(circle5, Constants.chj(71), Constants.chj(72), Constants.chj(53), Constants.chj(53));
            }
        }

        /// <summary>
        /// Draws a tapered marker, then an outlined gradient octagon, a smaller filled octagon, a
        /// bar-shaped octagon and two small squares, with the four inner layers colored by the same
        /// Constants.chh arguments that DrawIcon passes for ZONE.
        /// </summary>
        private static void DrawWaypoint(Graphics g)
        {
            Color outlineColor = FromRgb(Constants.chh(144));
            DrawMarker(g, Constants.chj(63), Constants.chj(41), Constants.chj(63), Constants.chj(13), Constants.chj(9), outlineColor, FromRgb(Constants.chh(134)), FromRgb(Constants.chh(145)));

            using (GraphicsPath path = CreateRoundedPolygonPath(Constants.chj(18), Constants.chj(73), Constants.chj(19), Constants.chj(15)))
            {
                using (LinearGradientBrush gradient = new LinearGradientBrush(
                    new RectangleF(Constants.chj(62), Constants.chj(64), Constants.chj(50), Constants.chj(50)),
                    FromRgb(Constants.chh(146)),
                    FromRgb(Constants.chh(147)),
                    Constants.chj(51)))
                {
                    gradient.WrapMode = WrapMode.TileFlipXY;
                    g.FillPath(gradient, path);
                }

                using (Pen outline = new Pen(outlineColor, Constants.chj(7)))
                {
                    outline.LineJoin = LineJoin.Round;
                    g.DrawPath(outline, path);
                }
            }

            // Stacked using statements dispose both the path and the brush when the block ends.
            using (GraphicsPath innerPath = CreateRoundedPolygonPath(Constants.chj(19), Constants.chj(70), Constants.chj(21), Constants.chj(13)))
            using (SolidBrush innerBrush = new SolidBrush(FromRgb(Constants.chh(110))))
            {
                g.FillPath(innerBrush, innerPath);
            }

            using (GraphicsPath barPath = CreateRoundedPolygonPath(Constants.chj(50), Constants.chj(74), Constants.chj(41), Constants.chj(7)))
            using (SolidBrush barBrush = new SolidBrush(FromRgb(Constants.chh(111))))
            {
                g.FillPath(barBrush, barPath);
            }

            using (SolidBrush square1 = new SolidBrush(FromRgb(Constants.chh(112))))
            {
                g.FillRectangle(square1, Constants.chj(75), Constants.chj(76), Constants.chj(9), Constants.chj(9));
            }

            using (SolidBrush square2 = new SolidBrush(FromRgb(Constants.chh(113))))
            {
                g.FillRectangle(square2, Constants.chj(64), Constants.chj(77), Constants.chj(8), Constants.chj(8));
            }
        }

        /// <summary>
        /// Fills and outlines a trapezoid centred on markerX, with half-widths topHalfWidth at topY
        /// and bottomHalfWidth at bottomY. For example, markerX 10, top half-width 2, bottom
        /// half-width 4, topY 2 and bottomY 12 give corners (8,2), (12,2), (14,12) and (6,12).
        /// </summary>
        private static void DrawMarker(Graphics g, float markerX, float topY, float bottomY, float topHalfWidth, float bottomHalfWidth, Color outlineColor, Color topColor, Color bottomColor)
        {
            PointF[] shape = new PointF[]
            {
                new PointF(markerX - topHalfWidth, topY),
                new PointF(markerX + topHalfWidth, topY),
                new PointF(markerX + bottomHalfWidth, bottomY),
                new PointF(markerX - bottomHalfWidth, bottomY)
            };

            // The gradient bounds come from the bottom half-width and the vertical span, so the
            // color ramp scales with the marker instead of the bitmap. Its height is bottomY minus
            // topY plus a margin, so topY must lie above bottomY for the ramp to run top to
            // bottom.
            using (LinearGradientBrush gradient = new LinearGradientBrush(
                new RectangleF(markerX - bottomHalfWidth - Constants.chj(7), topY - Constants.chj(7), bottomHalfWidth * Constants.chj(8) + Constants.chj(8), bottomY - topY + Constants.chj(8)),
                topColor,
                bottomColor,
                Constants.chj(51)))
            {
                gradient.WrapMode = WrapMode.TileFlipXY;
                g.FillPolygon(gradient, shape);
            }

            using (Pen pen = new Pen(outlineColor, Constants.chj(7)))
            {
                pen.LineJoin = LineJoin.Round;
                g.DrawPolygon(pen, shape);
            }
        }

        /// <summary>
        /// Builds a square with stair-stepped corners by stacking corner+1 rectangles, each one
        /// step less inset sideways and one step shorter vertically. For x=1, y=1, size=6, corner=1
        /// the rectangles are (2,1,4,6) and (1,2,6,4), whose union is a 6x6 square missing its four
        /// corner pixels. With corner 0 it draws one plain square.
        /// </summary>
        private static void FillRoundedSquare(Graphics g, Brush brush, int x, int y, int size, int corner)
        {
            for (int i = 0; i <= corner; i++)
            {
                int inset = corner - i;
                g.FillRectangle(brush, x + inset, y + i, size - inset * 2, size - i * 2);
            }
        }

        /// <summary>
        /// Returns a corner-cut octagon that the caller must dispose; every caller here wraps it in
        /// using. For x=0, y=0, size=10, corner=2 the points run clockwise as (2,0), (8,0), (10,2),
        /// (10,8), (8,10), (2,10), (0,8), (0,2).
        /// </summary>
        private static GraphicsPath CreateRoundedPolygonPath(float x, float y, float size, float corner)
        {
            GraphicsPath path = new GraphicsPath();
            PointF[] points = new PointF[]
            {
                new PointF(x + corner, y),
                new PointF(x + size - corner, y),
                new PointF(x + size, y + corner),
                new PointF(x + size, y + size - corner),
                new PointF(x + size - corner, y + size),
                new PointF(x + corner, y + size),
                new PointF(x, y + size - corner),
                new PointF(x, y + corner)
            };
            path.AddPolygon(points);
            return path;
        }

        /// <summary>
        /// Unpacks a 0xRRGGBB integer into an opaque color, ignoring any bits above the low 24. For
        /// example 0x336699 gives red 51, green 102 and blue 153 at alpha 255.
        /// </summary>
        private static Color FromRgb(int rgb)
        {
            return Color.FromArgb(255, (rgb >> 16) & 255, (rgb >> 8) & 255, rgb & 255);
        }
    }
}
