/*
 * A name paired with its bytes; because this is a struct holding an array reference, copies share
 * one Data array.
 */
namespace IxleRio.Publishing.Mobile
{
	internal struct MobiIndexRecord
	{
		public string Name;
		public byte[] Data;

		public MobiIndexRecord(string name, byte[] data)
		{
			Name = name;
			Data = data;
		}
	}
}
