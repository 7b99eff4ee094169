/*
 * Represents text printed on a page and its bounding box in source coordinates, and maps that box
 * onto the screen. Coordinates arrive as ints or as strings that are parsed. centerX and centerY
 * give the box midpoint. onScreenRect stays an empty rectangle until CalcOnScreenCoords is called.
 */
using System;
using iTextSharp.text;

namespace PrintProcessor
{
    public class PrintedText
    {
        public PrintedText(int p_pageNo, String p_text, int p_left, int p_top, int p_right, int p_bottom)
        {
            pageNo = p_pageNo;
            text = p_text;
            left = p_left;
            top = p_top;
            right = p_right;
            bottom = p_bottom;
        }

        public PrintedText(int p_pageNo, String p_text, String p_left, String p_top, String p_right, String p_bottom)
        {
            pageNo = p_pageNo;
            text = p_text;
            // Each coordinate string goes through int.Parse, which throws on text that is not a
            // plain integer.
            left = int.Parse(p_left);
            top = int.Parse(p_top);
            right = int.Parse(p_right);
            bottom = int.Parse(p_bottom);
        }

        public int pageNo { get; set; }
        public String text { get; set; }
        public int left { get; set; }
        public int top { get; set; }
        public int right { get; set; }
        public int bottom { get; set; }

        public int centerX
        {
            get
            {
                // Integer division truncates, so left 10 and right 15 give 12.
                return left + (right - left) / 2;
            }
        }

        public int centerY
        {
            get
            {
                return top + (bottom - top) / 2;
            }
        }

        public void CalcOnScreenCoords(float orgDpi, float screenDpi, int offsetX, int offsetY)
        {
            // Edges are scaled by the DPI ratio, and each cast truncates. For example, 300 to 96
            // DPI gives 0.32, so 100 becomes 32.
            float scale = screenDpi / orgDpi;
            int left = (int)(this.left * scale);
            int right = (int)(this.right * scale);
            int top = (int)(this.top * scale);
            int bottom = (int)(this.bottom * scale);

            var screenRect = new System.Drawing.Rectangle(
                left + offsetX,
                top + offsetY,
                right - left,
                bottom - top);
            // Grows the box by 2 on each side horizontally and by 1 vertically, so the width gains
            // 4 and the height gains 2.
            screenRect.Inflate(2, 1);

            this.onScreenRect = screenRect;
        }

        public System.Drawing.Rectangle onScreenRect { get; private set; }
    }
}
