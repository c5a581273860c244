/*
 * Exercises the control center's client logic against the in-process server that StubHost shares
 * across the collection. It covers ModuleManager switches and saved window state, AppSettingsStore
 * recovering from damaged or older settings files, championship and leaderboard row view models,
 * team access labels and Discord reminder timing. xUnit builds a new instance for each test, and
 * the constructor's LocalData.Reset deletes settings.json and the reminder files, so every test
 * starts as on a first launch. Tests that need persistence build a second ModuleManager or
 * AppSettingsStore over the same files to act as a restart. Server data such as XP, roles and
 * Patreon support is shaped through StubHost.Store or admin calls before the view models read it.
 */
using FenmeNex.Client.Services;
using FenmeNex.Client.Views.ControlCenter;
using FenmeNex.Client.Views.ControlCenter.Administration;
using FenmeNex.Client.Views.ControlCenter.Championship;
using FenmeNex.Contracts.Administration;
using FenmeNex.Contracts.Championship;
using FenmeNex.Contracts.Experience;
using FenmeNex.Contracts.Paddock;
using FenmeNex.Tests;

namespace FenmeNex.Client.Tests;

/// <summary>Control center: modules and their saved state (J5), championship (J11), team lists (J13), Discord reminder (J20).</summary>
[Collection(StubCollection.Name)]
public sealed class ControlCenterTests
{
    /// <summary>
    /// Order matters: assertions map this array through IsModuleEnabled and compare the result
    /// positionally with boolean lists, so reordering these keys means reordering every expected
    /// list.
    /// </summary>
    private static readonly string[] PublicModules = ["Standings", "TrackMap", "PitStops", "RaceControl"];
    private readonly StubHost _stub;

    public ControlCenterTests(StubHost stub)
    {
        _stub = stub;
        // Without this reset, one test's module switches or reminder timestamp would carry over
        // into the next test through the shared local files.
        LocalData.Reset();
    }

    // Only the windows need the session and timing clients; these tests open none.
    private ModuleManager Modules() => new(null!, null!, new AppSettingsStore(),
        new PaddockAccessCoordinator(new PaddockService.PaddockServiceClient(_stub.Channel())));

    [Fact]
    public void Modules_SwitchesAndWindowState_AreKeptAcrossRestarts()
    {
        // The using block disposes the first manager before the second one is built, as at an app
        // exit, so the restarted manager and store only see what reached the files on disk.
        using (var modules = Modules())
        {
            modules.SetModuleEnabled("TrackMap", true);
            modules.SetModuleEnabled("RaceControl", true);
            // Enabling and then disabling RaceControl checks that the latest switch wins; the
            // expected list has it off.
            modules.SetModuleEnabled("RaceControl", false);
            // What StandingsWindow saves when it is moved or resized.
            var store = new AppSettingsStore();
            // A whole-object Load then Save; the Standings entry written here is what the
            // restarted store must read back unchanged.
            var settings = store.Load();
            settings.Modules["Standings"] = new ModuleState { X = 300, Y = 40, Size = ModuleSize.Large, Width = 400, Height = 850 };
            store.Save(settings);
        }

        using var restarted = Modules();
        var standings = new AppSettingsStore().Load().Modules["Standings"];

        // Read in PublicModules order: Standings is off because it was never switched on, TrackMap
        // is on, PitStops was never touched, and RaceControl is off after its second switch.
        Assert.Equal([false, true, false, false], PublicModules.Select(restarted.IsModuleEnabled));
        // Comparing one tuple of doubles checks all five saved fields of the Standings entry in a
        // single assert.
        Assert.Equal((300d, 40d, ModuleSize.Large, 400d, 850d), (standings.X, standings.Y, standings.Size, standings.Width, standings.Height));
    }

    [Fact]
    public void Modules_EnteringThePaddock_SwitchesOffThePublicModulesOnly()
    {
        using var modules = Modules();
        // PaddockDiffusion is added to the switched-on set so the test also proves it lies outside
        // what DisablePublicModulesForPaddock turns off.
        foreach (var key in PublicModules.Append("PaddockDiffusion")) modules.SetModuleEnabled(key, true);

        modules.DisablePublicModulesForPaddock();

        // The first four entries, the public modules, are off; the fifth, PaddockDiffusion, stays
        // on.
        Assert.Equal([false, false, false, false, true], PublicModules.Append("PaddockDiffusion").Select(modules.IsModuleEnabled));
        // PitStops was never moved here, so (480, 520) is its starting position; the assert shows
        // the switch-off left the position as it was.
        var pitStops = new AppSettingsStore().Load().Modules["PitStops"];
        Assert.Equal((480d, 520d), (pitStops.X, pitStops.Y)); // positions stay
    }

    [Fact]
    public void Settings_DamagedFileStartsOver_OlderFileGainsTheModulesItLacks()
    {
        // A truncated JSON object: Load must fall back to the defaults rather than fail, which the
        // next assert checks through RaceControl's starting position and a count of five module
        // entries.
        LocalData.Write("settings.json", "{\"Modules\": ");
        var defaults = new AppSettingsStore().Load();
        Assert.Equal((80d, 620d, 5), (defaults.Modules["RaceControl"].X, defaults.Modules["RaceControl"].Y, defaults.Modules.Count));

        // An older file that knows only Standings: its Visible flag must survive, and
        // PaddockDiffusion, absent from the file, must still be switchable and readable
        // afterwards.
        LocalData.Write("settings.json", "{\"Modules\": {\"Standings\": {\"Visible\": true}}}");
        using var modules = Modules();
        modules.SetModuleEnabled("PaddockDiffusion", true);

        Assert.True(modules.IsModuleEnabled("Standings"));
        Assert.True(modules.IsModuleEnabled("PaddockDiffusion"));
    }

    [Fact]
    public async Task Championship_ConstructorsTab_ShowsTheServerStandings()
    {
        // Expected values come from this response rather than literals, so the test follows
        // whatever standings the server serves.
        var snapshot = await new ChampionshipService.ChampionshipServiceClient(_stub.Admin.Channel)
            .GetCurrentStandingsAsync(new ChampionshipRequest());

        var rows = snapshot.Constructors.Select(ChampionshipEntryViewModel.From).ToList();

        Assert.Equal(snapshot.Constructors.Select(item => (item.Position, item.Name, $"{item.Points} PTS")),
            rows.Select(row => (row.Position, row.Title, row.PointsText)));
        // Every constructor row is a team with the same fixed avatar background and no image,
        // whatever the server sent.
        Assert.All(rows, row => Assert.Equal((true, "E9EDF3", null), (row.IsTeam, row.AvatarBackgroundHex, row.ImageSource)));
    }

    [Fact]
    public void Championship_RowTexts()
    {
        // A three-word name with a double space still yields exactly two initials, "AM".
        var team = ChampionshipEntryViewModel.From(new ConstructorStanding { Name = "aston  martin aramco", Points = 43, Wins = 1, PositionChange = -2 });
        // No bundled portrait for this code and a plain-http headshot: initials, no image.
        var driver = ChampionshipEntryViewModel.From(new DriverStanding
        {
            Code = "HAD", TeamName = "Racing Bulls", Wins = 3, PositionChange = 2, TeamColorHex = "6692FF", HeadshotUrl = "http://img.example/had.png",
        });

        // The negative change is shown with the Unicode minus sign, not a hyphen, and a single win
        // takes the singular "victoire"; the driver's three wins below take the plural.
        Assert.Equal(("AM", "43 PTS", "1 victoire", "−2", "FF6B65"), (team.Initials, team.PointsText, team.WinsText, team.ChangeText, team.ChangeColorHex));
        // The subtitle joins code and team with a spaced middle dot, the initials are the
        // three-letter code, a positive change gets a plus sign, and the avatar background is the
        // TeamColorHex value.
        Assert.Equal(("HAD  ·  Racing Bulls", "HAD", "3 victoires", "+2", "6692FF", null),
            (driver.Subtitle, driver.Initials, driver.WinsText, driver.ChangeText, driver.AvatarBackgroundHex, driver.ImageSource));
    }

    [Fact]
    public async Task Leaderboard_FindMe_ShowsTheMembersLevelAndProgress()
    {
        // MemberAsync appends a counter to this prefix, giving a username starting "classement";
        // its first two letters give the expected initials "CL".
        var member = await _stub.MemberAsync("classement");
        _stub.Store.AddExperience(member.Email, 100); // level 4 runs from 72 to 128 XP
        _stub.Store.RefreshLeaderboard();

        var board = await new ExperienceService.ExperienceServiceClient(member.Channel)
            .GetLeaderboardAsync(new LeaderboardRequest { AroundMe = true, Limit = 50 });
        // Single on IsCurrentUser requires the around-me page to contain exactly one entry for the
        // caller.
        var me = new ExperienceLeaderboardEntryViewModel { Source = board.Entries.Single(entry => entry.IsCurrentUser) };

        // Progress is counted within the level: 100 − 72 = 28 XP earned out of 128 − 72 = 56,
        // while the text shows total XP against the level's upper bound.
        Assert.Equal(("NIV. 4", "100 / 128 XP", 28d, 56d, "CL", "TOI"),
            (me.LevelText, me.ProgressText, me.ProgressValue, me.ProgressMaximum, me.Initials, me.CurrentUserText));
    }

    [Fact]
    public async Task Leaderboard_MembersTiedOnXp_EachHaveTheirOwnRank_OlderAccountFirst()
    {
        // The tuple's awaits run left to right, so "older" is registered first; both share the
        // prefix and get distinct counter suffixes.
        var (older, newer) = (await _stub.MemberAsync("egal"), await _stub.MemberAsync("egal"));
        _stub.Store.AddExperience(older.Email, 60);
        _stub.Store.AddExperience(newer.Email, 60);
        _stub.Store.RefreshLeaderboard();

        var board = await new ExperienceService.ExperienceServiceClient(newer.Channel).GetLeaderboardAsync(new LeaderboardRequest { Limit = 100 });
        var rows = board.Entries.Select(entry => new ExperienceLeaderboardEntryViewModel { Source = entry }).ToList();
        // Single fails if the member's row is missing or repeated, so this also checks each member
        // appears exactly once.
        int RankOf(Member member) => rows.Single(row => row.Source.UserId == member.Id).Rank;

        // ChampionshipPanel puts ranks 1–3 on the podium and the others in the list: no rank may be shared.
        Assert.Equal(Enumerable.Range(1, rows.Count), rows.Select(row => row.Rank));
        // At equal XP the earlier account ranks exactly one place ahead, with no one sharing a
        // rank between them.
        Assert.Equal(RankOf(older) + 1, RankOf(newer));
    }

    [Fact]
    public void Leaderboard_MaximumLevelAndInitials()
    {
        // MaximumLevel overrides the progress: the text reads "NIVEAU MAXIMUM" and the bar is full
        // at 100 of 100. The username yields "JD" from the first letters of its first and last
        // parts.
        var top = new ExperienceLeaderboardEntryViewModel { Source = new() { Username = "jean-pierre.dupont", MaximumLevel = true } };

        Assert.Equal(("NIVEAU MAXIMUM", 100d, 100d, "JD"), (top.ProgressText, top.ProgressValue, top.ProgressMaximum, top.Initials));
        // Edge cases: a one-letter name gives that letter uppercased, and a name made only of a
        // space, an underscore and a space gives "FV".
        Assert.Equal(["X", "FV"], new[] { "x", " _ " }.Select(name => new ExperienceLeaderboardEntryViewModel { Source = new() { Username = name } }.Initials));
    }

    [Fact]
    public async Task Team_ListsShowWhatTheAdministratorGranted()
    {
        var admin = new AdministrationService.AdministrationServiceClient(_stub.Admin.Channel);
        var (moderator, vip, patron) = (await _stub.MemberAsync("modo"), await _stub.MemberAsync("vip"), await _stub.MemberAsync("mecene"));
        await admin.SetUserAccessAsync(new SetUserAccessRequest { UserId = moderator.Id, UpdateRole = true, Role = ApplicationRole.Moderator });
        await admin.SetUserAccessAsync(new SetUserAccessRequest { UserId = vip.Id, UpdateManualVip = true, ManualVip = true });
        // Patreon support is set in the store directly rather than through the admin API; the row
        // below shows "VIP Patreon" and, unlike a manual VIP, offers no removal.
        _stub.Store.SetPatreonSupport(patron.Email, linked: true, paid: true);

        // The rows below find moderators in group 1 and VIPs in group 2; every call reads the list
        // fresh from the server.
        async Task<TeamMemberViewModel> Row(int group, Member member) => new()
        {
            Source = (await admin.ListTeamAsync(new ListTeamRequest { Group = group })).Users.Single(user => user.UserId == member.Id),
        };

        // The tuple is (label, can remove moderator, can remove VIP): a moderator can lose the
        // role, and a manual VIP can lose VIP.
        Assert.Equal(("Modérateur", true, false), Describe(await Row(1, moderator)));
        Assert.Equal(("Membre · VIP manuel", false, true), Describe(await Row(2, vip)));
        Assert.Equal(("Membre · VIP Patreon", false, false), Describe(await Row(2, patron)));
        // The administrator's access can't be removed from the lists.
        Assert.Equal(("Administrateur · VIP manuel", false, false),
            Describe(new TeamMemberViewModel { Source = new() { Role = ApplicationRole.Admin, ManualVip = true } }));

        static (string, bool, bool) Describe(TeamMemberViewModel row) => (row.AccessLabel, row.CanRemoveModerator, row.CanRemoveVip);
    }

    [Fact]
    public void DiscordReminder_ShownOnceThenRested_AndCanBeSwitchedOff()
    {
        // This holds only because the constructor's Reset deleted the reminder files: with no
        // files, the reminder counts as enabled and never shown.
        Assert.True(DiscordReminderState.IsEnabled() && DiscordReminderState.CanShowNow()); // first launch

        // Marking the reminder as shown starts its rest period, so it cannot show again straight
        // away.
        DiscordReminderState.MarkShownNow();
        Assert.False(DiscordReminderState.CanShowNow());

        // The switch is checked both ways, so a flag that could only be turned off would fail the
        // test.
        DiscordReminderState.SetEnabled(false);
        Assert.False(DiscordReminderState.IsEnabled());
        DiscordReminderState.SetEnabled(true);
        Assert.True(DiscordReminderState.IsEnabled());
    }

    [Fact]
    public void DiscordReminder_ComesBackAfterTwoDays()
    {
        // Writes the last-shown time straight into the reminder file instead of calling
        // MarkShownNow, so the test controls the timestamp exactly.
        bool ShownAt(string value) { LocalData.Write("discord-reminder.txt", value); return DiscordReminderState.CanShowNow(); }
        // The cut-off is two days: one minute short of it stays quiet and one minute past it shows
        // again. The one-minute margins keep the result stable while the clock moves during the
        // run.
        var twoDaysAgo = DateTimeOffset.UtcNow.AddDays(-2);

        Assert.False(ShownAt(twoDaysAgo.AddMinutes(1).ToString("O")));
        Assert.True(ShownAt(twoDaysAgo.AddMinutes(-1).ToString("O")));
        Assert.True(ShownAt("illisible")); // an unreadable date doesn't silence it
    }
}
