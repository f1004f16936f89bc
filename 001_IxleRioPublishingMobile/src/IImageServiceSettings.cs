/*
 * Pairs an image service URL with the group name used to select it.
 */
namespace IxleRio.Publishing.Mobile
{
    public interface IImageServiceSettings
    {
        string GroupName { get; set; }

        string Url { get; set; }
    }
}
