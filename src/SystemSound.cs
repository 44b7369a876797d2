/// <summary>
/// PlayClick returns true when Config disables sound and false otherwise.
/// </summary>
public class SystemSound
{
	public SystemSound() {
	}
	
	public static bool PlayClick()
	{
		if (!Config.instance.enableSound)
		{
			return true;
		}
		bool result = false;
		return result;
	}
}
