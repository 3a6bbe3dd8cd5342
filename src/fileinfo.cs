/*
 * Holds a file's directory, name and combined path as three plain strings.
 */
namespace SetupAndCalibration
{
	public struct fileinfo
	{
		public string filepath;

		public string filename;

		public string fullpath;
	}
}
