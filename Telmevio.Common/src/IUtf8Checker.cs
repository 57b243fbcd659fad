/*
 * Declares two yes-or-no checks, one given a file name, one given a stream.
 */
using System.IO;

namespace Telmevio.Common
{
	public interface IUtf8Checker
	{
		bool Check(string fileName);

		bool IsUtf8(Stream stream);
	}
}
