using System.Threading.Tasks;

namespace VisuPress
{
    /// <summary>
    /// Reports the progress of a long running operation.
    /// </summary>
    /// <param name="percent">Progress in percent (0 to 100).</param>
    public delegate Task PercentProgressCallback(int percent);
}
