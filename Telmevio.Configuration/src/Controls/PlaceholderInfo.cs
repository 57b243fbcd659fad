using Telmevio.Configuration;

namespace Telmevio.Controls
{
    /// <summary>
    /// A placeholder as the placeholder list offers it.
    /// </summary>
    public class PlaceholderInfo : Placeholder
    {
        public PlaceholderInfo(string category, string name, string value)
            : base(category, name, value)
        {
        }
    }
}
