/*
 * Paints ToolStrip, item, menu item, button and drop-down backgrounds as flat fills: blue when an
 * item is selected, otherwise the color from SkinDefs.GetToolStripBackColor(). Button, drop-down
 * and overflow painting hand off to the base ToolStripRenderer when SkinDefs.selectedSkin is
 * SKINS.STANDARD. The overflow button gets a linear gradient chosen by its pressed, selected or
 * normal state, and then an arrow bitmap. The vertical arrow is loaded from an embedded resource
 * in the constructor, and Dispose releases it along with the horizontal arrow.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace WELRITRO.BL.Data
{
    public class MyRenderer : ToolStripRenderer, IDisposable
    {
        /// <summary>
        /// The horizontal arrow is drawn only while this field is non-null, and the constructor
        /// does not set it.
        /// </summary>
        private System.Drawing.Bitmap ofArrowHorizontal;
        private System.Drawing.Bitmap ofArrowVertical;
        /// <summary>
        /// Each overflow state uses a start color, an end color and an angle in degrees for a
        /// LinearGradientBrush; 90 runs the gradient from top to bottom.
        /// </summary>
        private System.Drawing.Color ofColor1 = Color.DarkSlateGray; //OverflowButton gradient
        private System.Drawing.Color ofColor2 = Color.Gray; //OverflowButton gradient
        private int ofAngle = 90; //OverflowButton gradient
        private System.Drawing.Color ofHighlightColor1 = Color.Gray; //OverflowButton Highlighted gradient
        private System.Drawing.Color ofHighlightColor2 = Color.White; //OverflowButton Highlighted gradient
        private int ofHighlightAngle = 90; //OverflowButton Highlighted gradient
        private System.Drawing.Color ofPressedColor1 = Color.White;  //OverflowButton gradient
        private System.Drawing.Color ofPressedColor2 = Color.Gray;  //OverflowButton gradient
        private int ofPressedAngle = 90; //OverflowButton gradient

        public MyRenderer()
        {
            // A manifest resource name must match the embedded file's full resource path.
            // GetManifestResourceStream returns null for an unknown name, and the Bitmap
            // constructor then throws.
            string ofResourceName = "WELRITRO.BL.Data.Images.OverflowArrowVertical.bmp";
            System.IO.Stream stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(ofResourceName);
            ofArrowVertical = new System.Drawing.Bitmap(stream);
            stream.Close();
            if (ofArrowVertical != null)
            {
                ofArrowVertical.MakeTransparent();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The bitmaps are managed objects, so they are released only when disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (ofArrowHorizontal != null)
                    ofArrowHorizontal.Dispose();
                if (ofArrowVertical != null)
                    ofArrowVertical.Dispose();
            }
        }

        protected override void OnRenderItemBackground(ToolStripItemRenderEventArgs e)
        {
            // The item's Graphics uses the item's own coordinates, so the fill starts at (0,0); a
            // 60x22 item gets a 60x22 rectangle.
            Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
            
            using (Brush backbrush = new SolidBrush(e.Item.Selected ? Color.Blue : SkinDefs.GetToolStripBackColor()))
            {
                e.Graphics.FillRectangle(backbrush, bounds);
            }            
        }

        protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
        {
            Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);

            using (Brush backbrush = new SolidBrush(e.Item.Selected ? Color.Blue : SkinDefs.GetToolStripBackColor()))
            {
                e.Graphics.FillRectangle(backbrush, bounds);
            }
        }

        protected override void OnRenderToolStripBackground(ToolStripRenderEventArgs e)
        {
            // fill the whole area, including the gripper
            Rectangle bounds = e.AffectedBounds;

            using (Brush backbrush = new SolidBrush(SkinDefs.GetToolStripBackColor()))
            {
                e.Graphics.FillRectangle(backbrush, bounds);
            }
        }

        protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
        {
            // Under the STANDARD skin the base renderer paints the button, and the return keeps
            // the flat fill from painting over it.
            if (SkinDefs.selectedSkin == SKINS.STANDARD)
            {
                base.OnRenderButtonBackground(e);
                return;
            }

            Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);
            
            using (Brush backbrush = new SolidBrush(e.Item.Selected ? Color.Blue : SkinDefs.GetToolStripBackColor()))
            {
                e.Graphics.FillRectangle(backbrush, bounds);
            }            
        }

        protected override void OnRenderDropDownButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if (SkinDefs.selectedSkin == SKINS.STANDARD)
            {
                base.OnRenderDropDownButtonBackground(e);
                return;
            }

            Rectangle bounds = new Rectangle(Point.Empty, e.Item.Size);

            Color backColor = e.Item.Selected ? Color.Blue : SkinDefs.GetToolStripBackColor();
            // An unselected drop-down item keeps its own BackColor only when it equals
            // Color.LightGreen or Color.Red. Color equality also compares named-color state, so a
            // FromArgb color with the same RGB does not match.
            if (!e.Item.Selected)
            {
                if (e.Item.BackColor == Color.LightGreen || e.Item.BackColor == Color.Red)
                {
                    backColor = e.Item.BackColor;
                }
            }
           
            using (Brush backbrush = new SolidBrush(backColor))
            {
                e.Graphics.FillRectangle(backbrush, bounds);
            }
        }

        protected override void OnRenderOverflowButtonBackground(ToolStripItemRenderEventArgs e)
        {
            if (SkinDefs.selectedSkin == SKINS.STANDARD)
            {
                base.OnRenderOverflowButtonBackground(e);
                return;
            }

            LinearGradientBrush brush = null;

            // A disabled overflow button gets no gradient, so brush stays null, but its arrow
            // below is still drawn.
            if (e.ToolStrip.OverflowButton.Enabled)
            {
                if (e.ToolStrip.OverflowButton.Pressed)
                {
                    brush = new LinearGradientBrush(e.ToolStrip.OverflowButton.Bounds, ofPressedColor1, ofPressedColor2, ofPressedAngle);
                    // The brush's gradient is laid out over the button's Bounds, while the fill
                    // covers the Graphics clip area.
                    e.Graphics.FillRectangle(brush, e.Graphics.ClipBounds);
                }
                else if (e.ToolStrip.OverflowButton.Selected)
                {
                    brush = new LinearGradientBrush(e.ToolStrip.OverflowButton.Bounds, ofHighlightColor1, ofHighlightColor2, ofHighlightAngle);
                    e.Graphics.FillRectangle(brush, e.Graphics.ClipBounds);
                }
                else
                {
                    brush = new LinearGradientBrush(e.ToolStrip.OverflowButton.Bounds, ofColor1, ofColor2, ofAngle);
                    e.Graphics.FillRectangle(brush, e.Graphics.ClipBounds);
                }
            }

            //render arrow at the bottom
            if (e.ToolStrip.OverflowButton.Width < e.ToolStrip.OverflowButton.Height)
            {
                // A button narrower than it is tall counts as vertical. The arrow rectangle starts
                // at button height minus bitmap height: a 20-pixel-tall button with an 8-pixel
                // arrow gives y = 12, with the button's full width and height.
                e.Graphics.DrawImage(ofArrowVertical, new Rectangle(0, e.ToolStrip.OverflowButton.Height - ofArrowVertical.Height, e.ToolStrip.OverflowButton.Bounds.Width, e.ToolStrip.OverflowButton.Bounds.Height));
            }
            else if (ofArrowHorizontal != null)
            {
                e.Graphics.DrawImage(ofArrowHorizontal, new Rectangle(e.ToolStrip.OverflowButton.Width - ofArrowHorizontal.Width, 0, ofArrowHorizontal.Width, e.ToolStrip.OverflowButton.Bounds.Height));
            }

            // The brush is created only on the enabled path, hence the null check before Dispose.
            if (brush != null)
                brush.Dispose();
        }
    }
}
