/*
 * Provides a shared Empty session with blank user names, whose Culture and Language are taken once
 * from the thread that first runs the static constructor.
 */
using System.Threading;
using Telmevio.Common.Annotations;

namespace Telmevio.Docuware
{
    public class SessionInfo
	{
		[NotNull]
		public static SessionInfo Empty;

		static SessionInfo()
		{
			Empty = new SessionInfo
			{
				UserDisplayName = string.Empty,
				UserLogonName = string.Empty,
				Culture = Thread.CurrentThread.CurrentCulture.Name,
				Language = Thread.CurrentThread.CurrentUICulture.Name
			};
		}

        public string UserDisplayName { get; set; }

        public string UserLogonName { get; set; }

        public string Culture { get; set; }

        public string Language { get; set; }
	}
}
