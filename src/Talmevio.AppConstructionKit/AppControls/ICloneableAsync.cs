using System.Threading.Tasks;

namespace Talmevio.AppConstructionKit.AppControls
{
    /// <summary>
    /// An object that makes a deep copy of itself asynchronously.
    /// </summary>
    /// <typeparam name="T">The type of the copy.</typeparam>
    public interface ICloneableAsync<T>
    {
        /// <summary>
        /// Creates a deep copy.
        /// </summary>
        Task<T> Clone();
    }
}
