namespace Brimeto.SCS900.Framework.Application
{
    /// <summary>
    /// The host program. When one is given, the 3D view embeds its window in the host's control.
    /// </summary>
    public interface IApplication
    {
    }

    /// <summary>
    /// The host program's logger, handed on to the 3D view's components.
    /// </summary>
    public interface IApplicationLogger
    {
    }
}
