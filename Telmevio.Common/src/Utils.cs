using System;


namespace Telmevio.Common
{
	public static class Utils
	{
		const int OS_ANYSERVER = 29;

		[System.Runtime.InteropServices.DllImport("shlwapi.dll", SetLastError = true, EntryPoint = "#437")]
		private static extern bool IsOS(int os);

		/// <summary>	Returns the application name.	</summary>
		/// <returns>Application name</returns>
		/// <remarks>	This name can by overwritten by the by setting the legacy application property ApplicationName.	</remarks>
		public static string GetProductName()
		{
			try
			{
				if (string.IsNullOrWhiteSpace(FileSystem.ApplicationName))
				{
					var assemblyAttributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(
						typeof(System.Reflection.AssemblyProductAttribute), false);

					foreach (System.Reflection.AssemblyProductAttribute attribute in assemblyAttributes)
						return attribute.Product;
				}
				else
				{
					return FileSystem.ApplicationName;
				}
			}
			catch { }
			return string.Empty;
		}

		/// <summary>	Returns the company name.	</summary>
		/// <returns>Company name.</returns>
		public static string GetCompanyName()
		{
			var assemblyAttributes = System.Reflection.Assembly.GetEntryAssembly().GetCustomAttributes(typeof(System.Reflection.AssemblyCompanyAttribute), false);
			foreach (System.Reflection.AssemblyCompanyAttribute attribute in assemblyAttributes)
				return attribute.Company;
			return string.Empty;
		}

		/// <summary>	Returns information about the operating environment.</summary>
		/// <returns>Information about the operating environment.</returns>
		public static string GetEnvironmentInformation()
		{
			string result = string.Empty;
			try
			{
				result += "\nOperating System:   " + Environment.OSVersion.VersionString;
				result += "\nIs Windows Server:  " + Utils.IsWindowsServer().ToString();
				result += "\n64 bit supported:   " + Environment.Is64BitOperatingSystem.ToString();
				result += "\nCPU count:          " + Environment.ProcessorCount.ToString();

			}
			catch (Exception ex)
			{
				result += "\nCannot retrieve environment information.\n" + ex.Message;
			}

			return "Operating environment information:" + result;
		}

		/// <summary>	Returns if the current operating system is a server edition.</summary>
		/// <returns>True, if the currently used OS is a server edition</returns>
		public static bool IsWindowsServer()
		{
			return IsOS(OS_ANYSERVER);
		}

		/// <summary>	Returns a PointF value from a string formatted with X;Y	</summary>
		public static System.Drawing.PointF ParsePointF(string value)
		{
			if (string.IsNullOrWhiteSpace(value))
				throw new ArgumentNullException(nameof(value));

			var points = value.Split(new char[] { ';' });
			if (points.Length != 2)
				throw new ArgumentException("Please provide a string in the format X;Y");

			var x = 0F;
			var y = 0F;
			if (!float.TryParse(points[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out x))
				throw new System.InvalidCastException("The X-part of the value is not a valid float value");
			if (!float.TryParse(points[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out y))
				throw new System.InvalidCastException("The Y-part of the value is not a valid float value");

			return new System.Drawing.PointF(x, y);
		}

		/// <summary>	Replaces $DATE functions with their corresponding values.	</summary>
		public static string TryParseDateFunction(string value)
		{
			var pattern = @"(?<FunctionName>\$DATE)((?<Operator>[\+|-])(?<Modifier>[0-9]+))?";
			return System.Text.RegularExpressions.Regex.Replace(
				value,
				pattern,
				new System.Text.RegularExpressions.MatchEvaluator(
					delegate(System.Text.RegularExpressions.Match match)
					{
						var result = DateTime.Today;
						var functionOp = match.Groups["Operator"].Value;
						var modifier = match.Groups["Modifier"].Value;
						var mod = 0;
						if (int.TryParse(modifier, out mod))
						{
							if (!string.IsNullOrWhiteSpace(functionOp))
							{
								if (functionOp == "-")
									mod *= -1;
								result = result.AddDays(mod);
							}
						}
						return result.ToShortDateString();
					}));
		}

		/// <summary>	Returns a property value of the given object via Reflection.	</summary>
		/// <param name="obj">Object that has the required property</param>
		/// <param name="propertyName">The specific property</param>
		/// <param name="propertyType">The property Type</param>
		/// <returns>The value of the property.</returns>
		/// <remarks>	If a property is not found on the object, NULL is returned.	</remarks>
		public static object GetPropertyValue(object obj, string propertyName, Type propertyType)
		{
			if (obj == null)
				throw new ArgumentNullException("obj");

			if (string.IsNullOrWhiteSpace(propertyName))
				throw new ArgumentNullException("propertyName");

			try
			{
				var property = obj.GetType().GetProperty(propertyName, propertyType);
				if (property.CanRead == false)
					throw new Exception("Property has no getter.");

				return property.GetValue(obj, null);
			}
			catch
			{
				return null;
			}
		}

		/// <summary>	Returns a typed property value of the given object via Reflection.	</summary>
		/// <typeparam name="T">Output type</typeparam>
		/// <param name="obj">Object that has the required property</param>
		/// <param name="propertyName">The specific property</param>
		/// <returns>The value of the property or default(T) if there is no such property.</returns>
		public static T GetPropertyValue<T>(object obj, string propertyName)
		{
			var value = GetPropertyValue(obj, propertyName, typeof(T));
			if (value == null)
				return default(T);

			return (T)value;
		}

		/// <summary>	Returns a serialized stream of the provided object.	</summary>
		/// <param name="o">An object to serialize</param>
		/// <returns>A serialized stream of the provided object.</returns>
		public static System.IO.Stream GetAsStream(object o)
		{
			if (o == null)
				return null;

			var result = new System.IO.MemoryStream();
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();
			formatter.Serialize(result, o);

			return result;
		}

		/// <summary>	Returns an object from a binary stream.	</summary>
		/// <typeparam name="T">Output type</typeparam>
		/// <param name="stream">Stream to serialize</param>
		/// <returns>An object of type T</returns>
		/// <remarks>	Use this method to restore values from the bin directory.	</remarks>
		public static T GetFromStream<T>(System.IO.Stream stream)
		{
			if (stream == null || !stream.CanRead)
				return default(T);

			stream.Position = 0;
			var formatter = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			var result = formatter.Deserialize(stream);
			if (result is T)
				return (T)result;

			throw new ArgumentException("stream is not a valid stream of type T");
		}

		/// <summary>	Returns the encoding of the given name or code page; a blank name gives UTF-8.	</summary>
		/// <param name="name">Encoding name such as "utf-8" or "windows-1252", or a code page number.</param>
		public static System.Text.Encoding GetEncoding(string name)
		{
			if (string.IsNullOrWhiteSpace(name))
				return System.Text.Encoding.UTF8;

			int codePage;
			if (int.TryParse(name, out codePage))
				return System.Text.Encoding.GetEncoding(codePage);

			return System.Text.Encoding.GetEncoding(name.Trim());
		}

		/// <summary>	Returns the product version &lt;Major.Minor.Build&gt;	</summary>
		/// <returns>Product version</returns>
		/// <remarks>	This method is called from the localization file, so do not rename or remove this method without updating the localization file.</remarks>
		public static string GetProductVersion()
		{
			return System.Reflection.Assembly.GetCallingAssembly().GetName().Version.ToString(3);
		}

	}
}
