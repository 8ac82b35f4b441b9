using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Xunit;

// The data assets (protocol, GameData, version) as the game's own code loads them.
public class DataTests : FreshWorld
{
	static string SourceFolder()
	{
		DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
		while (dir != null && !File.Exists(Path.Combine(dir.FullName, "Game.sln")))
			dir = dir.Parent;
		Assert.NotNull(dir);
		return Path.Combine(dir.FullName, "src");
	}

	[Fact]
	public void EveryMessageSentOrHandledIsInTheProtocol()
	{
		GameManager gm = GameManager.Instance;
		var sent = Directory.GetFiles(SourceFolder(), "*.cs", SearchOption.AllDirectories)
			.SelectMany(f => Regex.Matches(File.ReadAllText(f), "CreateStream\\(\"([^\"]+)\"\\)").Select(m => m.Groups[1].Value))
			.Distinct().ToList();
		Assert.NotEmpty(sent);
		Assert.DoesNotContain(sent, id => gm.CreateStream(id) == null);

		Protocol protocol = (Protocol)typeof(GameManager).GetField("m_Protocol", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(gm);
		var missing = new[] { typeof(GameManager), typeof(GameMain), typeof(ServerTest) }
			.SelectMany(t => Enum.GetValues(t.GetNestedType("PACKET", BindingFlags.NonPublic)).Cast<object>()
				.Select(v => new { name = v.ToString(), code = Convert.ToInt32(v), owner = t.Name }))
			.Where(p => protocol.Find(p.code)?.code_text != p.name)
			.Select(p => p.owner + "." + p.name + "=" + p.code).ToList();
		Assert.Empty(missing);
	}

	[Fact]
	public void EveryTableAndTheVersionLoad()
	{
		TableManager tables = TableManager.Instance;
		var empty = typeof(TableManager).GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly)
			.Where(f => typeof(ICollection).IsAssignableFrom(f.FieldType) && ((ICollection)f.GetValue(tables)).Count == 0)
			.Select(f => f.Name).ToList();
		Assert.Empty(empty);
		Assert.Equal(10, tables.GetRobot(GameManager.Instance.SelectBot).id);

		GameObject go = new GameObject();
		go.SetActive(false);
		GameMain main = go.AddComponent<GameMain>();
		main.LoadVersion();
		Assert.False(string.IsNullOrWhiteSpace((string)typeof(GameMain).GetField("m_Version", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(main)));
	}

	// The option screen lists countries by their text and finds each back by it, in every language.
	[Fact]
	public void EachCountryIsFoundByItsNameInEveryLanguage()
	{
		foreach (Language lan in Enum.GetValues(typeof(Language)))
		{
			UIDisplayText.m_Language = lan.ToString();
			foreach (GameData.Country country in TableManager.Instance.m_Country.Values)
				Assert.Same(country, TableManager.Instance.GetCountryLan(StringUtil.GetIngameText(country.lan)));
		}
	}

	// Revive: a robot with every part still pays for a continue, and more parts never cost less.
	[Fact]
	public void ContinueCostCoversEveryUpgradeLevel()
	{
		TableManager t = TableManager.Instance;
		int most = (int)(t.GetConst("AtkMaxPartCount").value / t.GetConst("AtkUpgradePartCount").value)
			+ (int)(t.GetConst("DefMaxPartCount").value / t.GetConst("DefUpgradePartCount").value);
		for (int upgrade = 1; upgrade <= most; upgrade++)
			Assert.True(t.GetContinueCost(upgrade) >= t.GetContinueCost(upgrade - 1) && t.GetContinueCost(upgrade) > 0, "upgrade " + upgrade);
	}
}
