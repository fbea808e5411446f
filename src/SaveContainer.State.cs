public sealed partial class SaveContainer
{
    /// <summary>
    /// A container is Opening until the storage device has opened it, then Opened.
    /// </summary>
    public enum ContainerState
    {
        Opening,
        Opened
    }
}
