/*
 * Chinese display strings kept as public static fields, readable without an instance of this
 * MonoBehaviour and reassignable at runtime.
 */
using UnityEngine;

public class TranlationStr : MonoBehaviour
{
	public static string m_SelfName = "你";
	public static string m_YouSelf = "自己";
	public static string m_Ace = "游戏能手";
	public static string m_YouFasterTime = "最快记录";
	public static string m_WorldRecord = "世界纪录";
	public static string m_BuyCar = "或者现在购买";
	public static string m_lap = "圈";
	public static string m_LeadName = "牛摩王";
	public static string m_Yuan = "元";
	/// <summary>
	/// The embedded newline splits this failure message across two lines.
	/// </summary>
	public static string m_DownLoadFaildInfo = "下载地图失败.\n请检查你的网络后重试.";
	public static string m_Level = "等级";
	public static string m_Forever = "永恒";
	public static string m_fat = "精挑细选";
	public static string m_mx = "冒险";
	public static string m_blackHourse = "黑马";
	public static string m_DongKu = "无名洞窟";
	/// <summary>
	/// Two concatenated literals, with embedded newlines, tabs and padding spaces shaping the help
	/// text's layout.
	/// </summary>
	public static string m_Help = " 帮助\n1.“加”键启动,“刹”键刹车。\t\n2.方向键控制方向。          \n3.火箭为加速道具。          \n\n关于\n版本: 1.3.2\n发行商:示例游戏公司" +
		"\n邮箱:support@publisher.example                  \n客服电话: 10000000000                       \n\n\n\n";
}
