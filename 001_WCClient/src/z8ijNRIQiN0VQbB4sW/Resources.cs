using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Resources;
namespace z8ijNRIQiN0VQbB4sW
{
	[DebuggerNonUserCode]
	[GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
	internal class Resources
	{
		private static ResourceManager resourceMan;

		private static CultureInfo resourceCulture;

		internal Resources()
		{
			Y57Gp3dY4g3nahLsVTC.jKbKQtdNJ106PBoX5qc.tIPWEdGzCb8nx();
		}

		static Resources()
		{
			loAtUfd2Q3eD3RgPOvn.A4Arb3d3NJRlZw4FCrZ.kLjw4iIsCLsZtxc4lksN0j();
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				if (Resources.resourceMan == null)
				{
					Resources.resourceMan = new ResourceManager("z8ijNRIQiN0VQbB4sW.WN3APg4ouGGTEfiyoo", typeof(Resources).Assembly);
				}
				return Resources.resourceMan;
			}
		}

		internal static CultureInfo Culture
		{
			get
			{
				return Resources.resourceCulture;
			}
			set
			{
				Resources.resourceCulture = value;
			}
		}

		internal static string String1
		{
			get
			{
				return Resources.GetEntry(4460);
			}
		}

		internal static string String2
		{
			get
			{
				return Resources.GetEntry(4952);
			}
		}

		internal static string String3
		{
			get
			{
				return Resources.GetEntry(4972);
			}
		}

		internal static string String4
		{
			get
			{
				return Resources.GetEntry(4992);
			}
		}

		internal static string String5
		{
			get
			{
				return Resources.GetEntry(4478);
			}
		}

		internal static string String6
		{
			get
			{
				return Resources.GetEntry(4496);
			}
		}

		internal static string String7
		{
			get
			{
				return Resources.GetEntry(4514);
			}
		}

		internal static string String8
		{
			get
			{
				return Resources.GetEntry(4532);
			}
		}

		internal static string String9
		{
			get
			{
				return Resources.GetEntry(4550);
			}
		}

		internal static string String10
		{
			get
			{
				return Resources.GetEntry(4568);
			}
		}

		internal static string String11
		{
			get
			{
				return Resources.GetEntry(5132);
			}
		}

		internal static string String12
		{
			get
			{
				return Resources.GetEntry(5150);
			}
		}

		private static string GetEntry(int keyId)
		{
			string key = (string)uQXnhJdCDcv3MZx8PR9.KJNBhhdthsLrM0rbpFf.ppTcMP2C13i(keyId);
			return Resources.ResourceManager.GetString(key, Resources.resourceCulture);
		}
	}
}
