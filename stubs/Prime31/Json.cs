// Stands in for Prime31's Json settings switch (Prime31.Json.useSimpleJson); nothing here parses JSON.
namespace Prime31
{
	public static class Json
	{
		public static bool useSimpleJson;
	}
}
