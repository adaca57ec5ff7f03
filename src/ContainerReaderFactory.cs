/*
 * Hands out the default container reader, a new DiscIsoContainerReader each call.
 */
namespace ObbeNor
{
    public static class ContainerReaderFactory
    {
        public static IContainerReader CreateDefault()
        {
            return new DiscIsoContainerReader();
        }
    }
}
