/*
 * Holds one extracted string value paired with an integer index; both are set at construction and
 * stay writable.
 */
namespace PrintProcessor
{
    public class ExtractedFieldItem
    {
        public ExtractedFieldItem(int p_idx, string p_value)
        {
            idx = p_idx;
            value = p_value;
        }

        public int idx { get; set; }
        public string value { get; set; }
    }
}
