/*
 * Inclusive integer range; AbstractLineVM uses it for a line's channel numbers.
 */
namespace OneWireTool.ViewModels
{
    public struct MinMax
    {
        public int Min;
        public int Max;

        public MinMax(int min, int max)
        {
            this.Min = min;
            this.Max = max;
        }
    }
}
