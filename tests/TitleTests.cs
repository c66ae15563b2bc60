/*
 * Drives the title scene through a PlayerRun, which is given an optional tracker name and is
 * started with or without the licence already accepted. Each test sends text commands (click, key,
 * slide, choose, mouse, wait) and asserts on the properties that Show returns for a named object,
 * or on lines in the player's output. Several tests quit and start again on the same PlayerRun, so
 * settings written in one run must be read back in the next.
 */
using System;
using System.IO;
using System.Linq;
using Xunit;

/// <summary>The jobs of scene 0, the title, through the player.</summary>
public class TitleTests
{
    /// <summary>
    /// Expected colours of the gaze-mouse button: White while gaze control of the mouse is on, Grey
    /// while it is off.
    /// </summary>
    const string White = "RGBA(1.000, 1.000, 1.000, 1.000)", Grey = "RGBA(0.300, 0.300, 0.300, 1.000)";

    [Fact]
    public void StartEnablesOnceTheHelperNamesATracker()
    {
        // The name passed here is the tracker the helper reports; the test expects it to appear
        // verbatim as the label text.
        using (var p = new PlayerRun("Tracker-One"))
        {
            // A one-second wait gives the helper time to report before the button state is read.
            p.StartAccepted("wait 1");
            Assert.Equal("True", p.Show("startButton")["interactable"]);
            Assert.Equal("Tracker-One", p.Show("eyeTrackerName")["text"]);
            // The helper is told to keep the mouse off by default, even with a tracker present.
            Assert.Contains("helper: mouse_off", p.Output);
            p.Quit();
        }
    }

    [Fact]
    public void StartStaysDisabledWithoutATracker()
    {
        using (var p = new PlayerRun())
        {
            // The start click is sent anyway, and the absence of any PositionCheck output proves
            // it did not open the next scene.
            p.StartAccepted("wait 1", "click startButton", "wait 0.3");
            Assert.Equal("No EyeTracker.", p.Show("eyeTrackerName")["text"]);
            Assert.Equal("False", p.Show("startButton")["interactable"]);
            Assert.DoesNotContain("PositionCheck", p.Output);
            p.Quit();
        }
    }

    [Fact]
    public void LicenceIsAskedUntilAcceptedAndItsClicksAloneGoThrough()
    {
        using (var p = new PlayerRun())
        {
            // Start, unlike StartAccepted, leaves the licence unanswered, so the gaze click must
            // be held back while the canvas is up.
            p.Start("click gazeButton");
            Assert.Equal("True", p.Show("LicenceCanvas")["enabled"]);
            // The blocked click is reported by name, which shows that clicks outside the licence
            // do not go through.
            Assert.Contains("covered by the licence: gazeButton", p.WaitFor(l => l.StartsWith("covered")));
            p.Send("click Y_Btn");
            Assert.Equal("False", p.Show("LicenceCanvas")["enabled"]);
            p.Quit();
            // The answer file is read only after Quit, once the player has finished writing it.
            string[] licence = File.ReadAllLines(Path.Combine(p.Root, "Player_Data", "StreamingAssets", "LicenceAccept.txt"));
            Assert.Equal("OK", licence[0]);
            Assert.Contains("GPU:Null Device", licence);
            // The memory line must carry a real, non-zero figure in MB, not a placeholder.
            Assert.Contains(licence, l => l.StartsWith("Memory:") && l.EndsWith("MB") && l != "Memory:0MB");
            // A second start on the same root finds the saved OK and skips the licence.
            p.Start();
            Assert.Equal("False", p.Show("LicenceCanvas")["enabled"]);
            p.Quit();
        }
    }

    [Fact]
    public void RefusingTheLicenceQuitsAndAsksAgainNextTime()
    {
        using (var p = new PlayerRun())
        {
            p.Start("click N_Btn");
            // Quit(null) is expected to return true here, since refusing should already have ended
            // the player.
            Assert.True(p.Quit(null));
            Assert.Equal("No", File.ReadAllLines(Path.Combine(p.Root, "Player_Data", "StreamingAssets", "LicenceAccept.txt"))[0]);
            // A saved "No" does not count as acceptance, so the canvas comes back.
            p.Start();
            Assert.Equal("True", p.Show("LicenceCanvas")["enabled"]);
            p.Quit();
        }
    }

    [Fact]
    public void GazeMouseTogglesByKeyAndButtonAndKeepsItsStateInTheNextScene()
    {
        using (var p = new PlayerRun("T1"))
        {
            // X turns gaze mouse on; the button turns White and the helper is then told mouse_on.
            p.StartAccepted("key X", "wait 0.2");
            Assert.Equal(White, p.Show("gazeButton")["color"]);
            p.WaitFor(l => l == "helper: mouse_on");
            p.Send("click gazeButton");
            Assert.Equal(Grey, p.Show("gazeButton")["color"]);
            // The click turns it back off, and mouse_off must follow within the given limit.
            p.WaitFor(l => l == "helper: mouse_off", 2);
            // X turns it on again before starting, so the next scene's gazeBtn must open White.
            p.Send("key X", "wait 1", "click startButton", "wait 0.5");
            Assert.Equal(White, p.Show("gazeBtn")["color"]);
            // In the next scene X still toggles, now to Grey.
            p.Send("key X");
            Assert.Equal(Grey, p.Show("gazeBtn")["color"]);
            p.Quit();
        }
    }

    [Fact]
    public void OptionTabsShowTheirPanelAloneTheSecondFirst()
    {
        using (var p = new PlayerRun())
        {
            p.StartAccepted();
            // Tab 1 is shown first, not tab 0.
            Assert.Equal("False", p.Show("OptionTab_Panel0")["active"]);
            Assert.Equal("True", p.Show("OptionTab_Panel1")["active"]);
            p.Send("click OptionTab_Button0");
            Assert.Equal("True", p.Show("OptionTab_Panel0")["active"]);
            Assert.Equal("False", p.Show("OptionTab_Panel1")["active"]);
            // The selected tab's button turns black; the other is set to grey 0.75.
            Assert.Equal("RGBA(0.000, 0.000, 0.000, 1.000)", p.Show("OptionTab_Button0")["color"]);
            Assert.Equal("RGBA(0.750, 0.750, 0.750, 1.000)", p.Show("OptionTab_Button1")["color"]);
            p.Quit();
        }
    }

    [Fact]
    public void GazeTrailSettingsAreClampedSavedAndRestored()
    {
        using (var p = new PlayerRun())
        {
            p.StartAccepted("wait 0.2");
            Assert.Equal("Off", p.Show("enable_Txt")["text"]);
            Assert.Equal("3s", p.Show("gazeTraceTime_Text")["text"]);
            Assert.Equal("5px", p.Show("gazeTraceWidth_Text")["text"]);
            // Width is already at 20 when Up is clicked, so it stays 20px: 20 is the upper bound.
            p.Send("slide gazeTraceEnable_Slider 1", "click gazeTraceTime_Up", "slide gazeTraceWidth_Slider 20", "click gazeTraceWidth_Up");
            Assert.Equal("On", p.Show("enable_Txt")["text"]);
            Assert.Equal("4s", p.Show("gazeTraceTime_Text")["text"]);
            Assert.Equal("20px", p.Show("gazeTraceWidth_Text")["text"]);
            // Time set to 1 then Down stays 1s, so 1 is the lower bound.
            p.Send("slide gazeTraceTime_Slider 1", "click gazeTraceTime_Down");
            Assert.Equal("1s", p.Show("gazeTraceTime_Text")["text"]);
            // Up from 1 gives 2s, the value expected after the restart.
            p.Send("click gazeTraceTime_Up", "click gazeTraceColor_Dropdown", "wait 0.1");
            // The list holds the template's item and its inactive copy before the eight items.
            Assert.Equal("RGBA(1.000, 0.000, 1.000, 1.000)", p.Show("Item Image#5")["color"]);
            Assert.Equal("RGBA(0.000, 0.000, 1.000, 1.000)", p.Show("Item Image#8")["color"]);
            // Item 3 is the same entry as Item Image#5, with two template items counted before it.
            p.Send("click Item 3: Magenta");
            var colour = p.Show("gazeTraceColor_Dropdown");
            Assert.Equal("Magenta", colour["caption"]);
            Assert.Equal("RGBA(1.000, 0.000, 1.000, 1.000)", colour["captionColor"]);
            // G toggles the trail; pressed twice, it ends On, so On is what gets saved.
            p.Send("key G");
            Assert.Equal("Off", p.Show("enable_Txt")["text"]);
            p.Send("key G");
            p.Quit();

            p.StartAccepted("wait 0.2");
            Assert.Equal("On", p.Show("enable_Txt")["text"]);
            // The enable state is stored through the slider, which reads back 1.
            Assert.Equal("1", p.Show("gazeTraceEnable_Slider")["value"]);
            Assert.Equal("2s", p.Show("gazeTraceTime_Text")["text"]);
            Assert.Equal("20px", p.Show("gazeTraceWidth_Text")["text"]);
            Assert.Equal("RGBA(1.000, 0.000, 1.000, 1.000)", p.Show("gazeTraceColor_Dropdown")["captionColor"]);
            p.Quit();
        }
    }

    [Fact]
    public void GazeTrailFollowsTheMouseAndVanishesAfterItsTime()
    {
        using (var p = new PlayerRun())
        {
            // Colour index 4 is expected to be green. With a 1s trail the mouse moves from x 1060
            // to 1160 at y 640.
            p.StartAccepted("choose gazeTraceColor_Dropdown 4", "slide gazeTraceTime_Slider 1", "mouse 1060 640", "slide gazeTraceEnable_Slider 1", "wait 0.7", "mouse 1160 640");
            p.Send("wait 0.2");
            // Segments are named after their half-second group, the newest first; most have no length, the mouse being still.
            var segments = Enumerable.Range(0, 30).Select(k => p.Show("0#" + k)).TakeWhile(seg => seg.Count > 0).ToList();
            // Exactly one segment has length: the 100px jump, centred at (1060+1160)/2 = 1110 and
            // 5px high.
            var segment = segments.Single(seg => seg["size"] != "(0.00, 5.00)");
            Assert.Equal("RGBA(0.000, 1.000, 0.000, 1.000)", segment["color"]);
            Assert.Equal("(100.00, 5.00)", segment["size"]);
            Assert.Equal("(1110.00, 640.00, 0.00)", segment["position"]);
            Assert.Equal("(2.00, 1.00, 0.00)", p.Show("controlTarget_Obj")["position"]);
            // After 1.2s, more than the 1s trail time, every segment group is gone.
            p.Send("wait 1.2");
            Assert.Empty(p.Show("0"));
            // Link lines outlive the segments; only turning the trail off clears them.
            Assert.NotEqual("0", p.Show("gazeLinkLineCanvas_Transform")["children"]);
            p.Send("slide gazeTraceEnable_Slider 0", "wait 0.1");
            Assert.Equal("0", p.Show("gazeLinkLineCanvas_Transform")["children"]);
            p.Quit();
        }
    }

    [Fact]
    public void DefaultsDialogClosesByEitherButtonAndOpensByTheDefaultButton()
    {
        using (var p = new PlayerRun())
        {
            p.StartAccepted("click defalt_dialog_Yes");
            Assert.Equal("False", p.Show("defalt_dialog_Panel")["active"]);
            p.Send("click defalt_Button");
            Assert.Equal("True", p.Show("defalt_dialog_Panel")["active"]);
            p.Send("click defalt_dialog_No");
            Assert.Equal("False", p.Show("defalt_dialog_Panel")["active"]);
            p.Quit();
        }
    }

    [Fact]
    public void AudioPanelSetsLevelsIconsAndMixerAndKeepsThem()
    {
        using (var p = new PlayerRun())
        {
            // The back button hides base_panel, and the audio button brings it back.
            p.StartAccepted("click backbutton");
            Assert.Equal("False", p.Show("base_panel")["active"]);
            p.Send("click audiosettingbutton");
            Assert.Equal("True", p.Show("base_panel")["active"]);
            // One Down click moves BGM from 100 to 90, shows icon volume3 and sets the mixer to
            // -4.11 dB.
            p.Send("click BGM_Down");
            Assert.Equal("90", p.Show("BGM_Value")["text"]);
            Assert.Equal("volume3", p.Show("BGM_Icon")["sprite"]);
            Assert.Equal("-4.11", p.Show("aud_mixer")["BGM"]);
            // SE_Mute sets SE to 0, icon volume0 and the mixer to -80 dB.
            p.Send("slide BGM_Slider 20", "click SE_Mute");
            Assert.Equal("volume1", p.Show("BGM_Icon")["sprite"]);
            Assert.Equal("-44.22", p.Show("aud_mixer")["BGM"]);
            Assert.Equal("0", p.Show("SE_Value")["text"]);
            Assert.Equal("volume0", p.Show("SE_Icon")["sprite"]);
            Assert.Equal("-80.00", p.Show("aud_mixer")["SE"]);
            // While muted, moving the SE slider leaves the mixer at -80.
            p.Send("slide SE_Slider 50");
            Assert.Equal("-80.00", p.Show("aud_mixer")["SE"]);
            p.Quit();

            p.StartAccepted();
            Assert.Equal("20", p.Show("BGM_Slider")["value"]);
            Assert.Equal("-44.22", p.Show("aud_mixer")["BGM"]);
            Assert.Equal("0", p.Show("SE_Slider")["value"]);
            // Unmuting after a restart brings SE back to 100.
            p.Send("click SE_Mute");
            Assert.Equal("100", p.Show("SE_Slider")["value"]);
            p.Quit();
        }
    }

    [Fact]
    public void QuickMuteCyclesNoneBgmSeBoth()
    {
        using (var p = new PlayerRun())
        {
            p.StartAccepted("wait 0.3");
            // Expected mixer levels after each step. Step 0 (key B) mutes BGM only, sprite
            // muteState1; step 1 (button) mutes SE only, muteState2; step 2 mutes both,
            // muteState3; step 3 clears both and returns to muteState0.
            string[] bgm = { "-80.00", "0.00", "-80.00", "0.00" }, se = { "0.00", "-80.00", "-80.00", "0.00" };
            for (int i = 0; i < 4; i++)
            {
                // The second step uses the button, to show that it and the B key share one cycle.
                p.Send(i == 1 ? "click muteState_Button" : "key B", "wait 0.1");
                var mixer = p.Show("aud_mixer");
                Assert.Equal(bgm[i], mixer["BGM"]);
                Assert.Equal(se[i], mixer["SE"]);
                Assert.Equal("muteState" + (i + 1) % 4, p.Show("muteState_Button")["sprite"]);
            }
            // Quick mute leaves the BGM slider at 100.
            Assert.Equal("100", p.Show("BGM_Slider")["value"]);
            p.Quit();
        }
    }

    [Fact]
    public void Mp3BgmBecomesWavListedByNameChosenPerSceneAndRestored()
    {
        using (var p = new PlayerRun("T1"))
        {
            string bgm = Path.Combine(p.Root, "YOUR_RESOURCES", "BGM");
            Directory.CreateDirectory(bgm);
            string mp3 = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../data/tone.mp3");
            // b_second is copied first, so its later position in the list shows that entries are
            // sorted by name, not copy order.
            File.Copy(mp3, Path.Combine(bgm, "b_second.mp3"));
            File.Copy(mp3, Path.Combine(bgm, "a_first.mp3"));
            p.StartAccepted("wait 1");
            // Three options: the two converted files plus one further entry, so a_first is 1 and
            // b_second is 2.
            Assert.Equal("3", p.Show("BGM_Dropdown#1")["options"]);
            // Each mp3 must be removed once its wav is written.
            Assert.Empty(Directory.GetFiles(bgm, "*.mp3"));
            foreach (string wav in Directory.GetFiles(bgm, "*.wav"))
            {
                byte[] head = File.ReadAllBytes(wav);
                // Header fields at offsets 22, 24 and 34: one channel, 44100 Hz, 16 bits per
                // sample.
                Assert.Equal(1, BitConverter.ToInt16(head, 22));
                Assert.Equal(44100, BitConverter.ToInt32(head, 24));
                Assert.Equal(16, BitConverter.ToInt16(head, 34));
                // The length, minus the 46-byte header, at 2 bytes per sample and 44100 samples
                // per second, must last 1.0 to 1.1 seconds.
                Assert.InRange((head.Length - 46) / 2 / 44100.0, 1.0, 1.1);
            }
            // Choosing from dropdown 1 plays the clip in the preview source at once.
            p.Send("choose BGM_Dropdown#1 2", "wait 0.2");
            Assert.Equal("b_second", p.Show("BGM_Dropdown#1")["caption"]);
            var preview = p.Show("defaltbgm_audiosource");
            Assert.Equal("b_second", preview["clip"]);
            Assert.Equal("True", preview["playing"]);
            // Dropdown 0 chooses the title music and dropdown 1 the music of the next scene.
            p.Send("choose BGM_Dropdown#0 1");
            Assert.Equal("a_first", p.Show("BGM_Dropdown#0")["caption"]);
            p.Quit();

            p.StartAccepted("wait 1");
            Assert.Equal("2", p.Show("BGM_Dropdown#1")["value"]);
            var title = p.Show("titlebgm_audiosource");
            Assert.Equal("a_first", title["clip"]);
            Assert.Equal("True", title["playing"]);
            // The next scene's BGM source plays the clip chosen in dropdown 1.
            p.Send("click startButton", "wait 0.5");
            Assert.Equal("b_second", p.Show("BGM")["clip"]);
            Assert.Equal("True", p.Show("BGM")["playing"]);
            p.Quit();
        }
    }

    [Fact]
    public void ArrowHopsBetweenPlusAndMinusTwenty()
    {
        using (var p = new PlayerRun())
        {
            p.StartAccepted();
            // Thirty samples 0.05s apart cover about 1.5s of hopping.
            var xs = Enumerable.Range(0, 30).Select(i =>
            {
                p.Send("wait 0.05");
                string position = p.Show("HoppingArrow")["position"];
                // Takes the x coordinate from the "(x, y, z)" position text.
                return float.Parse(position.Substring(1, position.IndexOf(',') - 1), System.Globalization.CultureInfo.InvariantCulture);
            }).ToList();
            Assert.All(xs, x => Assert.InRange(x, -20f, 20f));
            // Beyond ±15 at both ends shows the arrow really hops the full range; the samples are
            // printed if it fails.
            Assert.True(xs.Max() > 15 && xs.Min() < -15, string.Join(" ", xs));
            p.Quit();
        }
    }
}
