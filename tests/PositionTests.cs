using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

/// <summary>The jobs of scene 1, the position check, and of quitting, through the player.</summary>
public class PositionTests
{
    /// <summary>
    /// Two samples of six numbers each. They differ only in the third and sixth values, 550 against
    /// 700, which the distance text shows as 55.0[cm] and 70.0[cm].
    /// </summary>
    const string Correct = "-30 0 550 30 0 550", TooFar = "-30 0 700 30 0 700";

    [Fact]
    public void SamplesSetTheMarksTextsAndSliders()
    {
        // The tracker text puts the name T1 on the first line and one Correct sample after it, so
        // the position check opens with every mark already shown.
        using (var p = new PlayerRun("T1\n" + Correct))
        {
            p.StartPositionCheck();
            foreach (string mark in new[] { "xCorrectImage", "yCorrectImage", "zCorrectImage", "widthCorrectImage2", "distanceCorrectImage2", "heightCorrectImage2", "angleCorrectImage2" })
                Assert.Equal("True", p.Show(mark)["active"]);
            Assert.Equal("55.0[cm]", p.Show("zDistText")["text"]);
            Assert.Equal("0.0[deg.]", p.Show("xAngText")["text"]);
            Assert.Equal("5.5", p.Show("zPosSlider")["value"]);
            Assert.Equal("3", p.Show("correctSE")["plays"]);
            Assert.Equal("(0.00, -12.50, -5.50)", p.Show("bodyObject")["position"]);

            // Moving only the depth to 700 clears the z mark and keeps the x mark, and the
            // distance text follows to 70.0[cm].
            p.AppendSamples(TooFar);
            p.Send("wait 0.3");
            Assert.Equal("False", p.Show("zCorrectImage")["active"]);
            Assert.Equal("True", p.Show("xCorrectImage")["active"]);
            Assert.Equal("70.0[cm]", p.Show("zDistText")["text"]);
            Assert.Equal("(1.00, 1.00, -0.14)", p.Show("eyeDistanceBaseObj_0")["scale"]);
            Assert.Equal("(1.00, 1.00, -0.14)", p.Show("eyeDistanceBaseObj_1")["scale"]);

            // A sample whose first three values are dashes must leave the distance text at its
            // last value, 70.0[cm], not at 55.0.
            p.AppendSamples("- - - 30 0 550");
            p.Send("wait 0.3");
            Assert.Equal("70.0[cm]", p.Show("zDistText")["text"]);

            // The angle mark takes the head's verdict from the next sample on, as a tracker streams it.
            string tilted = Correct + " 0 0 600 0 0 0.5";
            p.AppendSamples(tilted, tilted);
            p.Send("wait 0.3");
            // The last head value, 0.5, shows as 28.6 degrees, which is 0.5 radians converted to
            // degrees.
            Assert.Equal("28.6[deg.]", p.Show("xAngText")["text"]);
            Assert.Equal("False", p.Show("xCorrectImage")["active"]);
            Assert.Equal("StreamData : Eye & Head", p.Show("streamDataCategoryText")["text"]);
            Assert.Equal("4", p.Show("correctSE")["plays"]);
            p.Quit();
        }
    }

    [Fact]
    public void InteractionLabelStaysTwoSecondsAfterTheLatestPressAndIsKeptForTheNextStart()
    {
        using (var p = new PlayerRun("T1"))
        {
            // After the 2.2 s wait, whatever the label showed at start has gone, so any label seen
            // later comes from the presses.
            p.StartPositionCheck("wait 2.2");
            Assert.Equal("False", p.Show("InteractionObj")["active"]);
            // Two presses turn interaction on and back off, so the label reads "なし". It is still
            // shown 1.5 s after the second press although 3 s have passed since the first.
            p.Send("key I", "wait 1.5", "key I", "wait 1.5");
            Assert.Equal("True", p.Show("InteractionObj")["active"]);
            Assert.Equal("インタラクション : なし", p.Show("Interaction_Text")["text"]);
            // This makes 2.5 s since the latest press, past the two seconds the label stays.
            p.Send("wait 1");
            Assert.Equal("False", p.Show("InteractionObj")["active"]);
            // A third press leaves interaction on when the player quits. The restart below reuses
            // the same folder, so the saved "あり" must come back.
            p.Send("key I");
            p.Quit();

            p.StartPositionCheck();
            Assert.Equal("インタラクション : あり", p.Show("Interaction_Text")["text"]);
            p.Quit();
        }
    }

    [Fact]
    public void CelebrationPlaysOnEachNewEntryWithInteractionOn()
    {
        using (var p = new PlayerRun("T1"))
        {
            p.StartPositionCheck("key I");
            p.Show("InteractionObj");
            p.AppendSamples(Correct);
            p.Send("wait 2");
            Assert.Equal("1", p.Show("allCollectSE_0")["plays"]);
            Assert.Equal("1", p.Show("allCollectSE_1")["plays"]);
            Assert.Equal("True", p.Show("allCorrectParticleSystem_0")["playing"]);
            p.Send("wait 3");
            Assert.Equal("False", p.Show("allCorrectParticleSystem_1")["playing"]);
            // Leaving the correct position and coming back counts as a new entry, so the first
            // sound plays a second time.
            p.AppendSamples(TooFar, Correct);
            p.Send("wait 1");
            Assert.Equal("2", p.Show("allCollectSE_0")["plays"]);
            p.Quit();
        }
    }

    [Fact]
    public void NoCelebrationWithInteractionOffButOnTheNextEntryOnceTurnedOn()
    {
        using (var p = new PlayerRun("T1"))
        {
            p.StartPositionCheck();
            // Waits for the player here so the sample below is handled with interaction still off.
            p.Show("InteractionObj");
            p.AppendSamples(Correct);
            p.Send("wait 1.5");
            Assert.Equal("0", p.Show("allCollectSE_0")["plays"]);
            Assert.Equal("True", p.Show("zCorrectImage")["active"]);
            // Turning interaction on while already in the correct position plays nothing by
            // itself. Only the re-entry below brings the first play.
            p.Send("key I");
            p.Show("InteractionObj");
            p.AppendSamples(TooFar, Correct);
            p.Send("wait 1");
            Assert.Equal("1", p.Show("allCollectSE_0")["plays"]);
            p.Quit();
        }
    }

    [Fact]
    public void QuittingRecordsEverySampleUnderItsHeader()
    {
        // Four samples: the first has eye and head data, the second has only the second eye, and
        // the third and fourth have only both eyes.
        using (var p = new PlayerRun("T1\n" + Correct + " 0 0 600 0 0 0.05\n- - - 30 0 550\n" + Correct))
        {
            p.StartPositionCheck();
            p.Quit();
            string[] eye = File.ReadAllLines(Directory.GetFiles(Path.Combine(p.Root, "YOUR_RECORD"), "EyePosData_*.csv").Single());
            // One header line plus one line for each of the three eye samples.
            Assert.Equal(4, eye.Length);
            // The first column is cut off before comparing. The eye given as dashes is written as
            // Invalid with zeros, and the other eye as Valid with its values.
            Assert.Equal("Invalid,0,0,0,Valid,30,0,550", eye[2].Substring(eye[2].IndexOf(',') + 1));
            string[] head = File.ReadAllLines(Directory.GetFiles(Path.Combine(p.Root, "YOUR_RECORD"), "HeadPosData_*.csv").Single());
            // Only the first sample carries head data, so the head file holds its header and a
            // single row.
            Assert.Equal(2, head.Length);
            Assert.Equal("Valid,0,0,600,,Valid,0,Valid,0,Valid,0.05", head[1].Substring(head[1].IndexOf(',') + 1));
            Assert.All(eye.Concat(head), l => Assert.Equal(l.Contains("head") || l.Contains(",,") ? 12 : 9, l.Split(',').Length));
        }
    }

    [Fact]
    public void QuittingFromThePositionCheckTellsTheHelperPositionEndThenExit()
    {
        using (var p = new PlayerRun("T1"))
        {
            p.StartPositionCheck("wait 0.3");
            Assert.True(p.Quit());
            string output = p.Output;
            // The range check fails if either line is missing, since IndexOf then gives -1. It
            // also fails if PositionEnd comes after exit.
            Assert.InRange(output.IndexOf("helper: PositionEnd"), 0, output.IndexOf("helper: exit"));
            Assert.DoesNotContain("Exception", output);
        }
    }

    [Fact]
    public void KeysAndButtonsMoveBetweenScenesAndQuit()
    {
        using (var p = new PlayerRun("T1"))
        {
            p.StartPositionCheck("key M");
            Assert.Equal("False", p.Show("Cursor")["visible"]);
            p.Send("key P");
            Assert.Equal("True", p.Show("shortcutMenu")["active"]);
            p.Send("key Escape", "wait 0.3");
            // Escape leaves the position check for the title. The line is matched as the player
            // prints it.
            p.WaitFor(l => l == "Scenes: PositionCheck, Title");
            p.Send("key M", "key P", "wait 1", "click startButton", "wait 0.5");
            Assert.Equal("True", p.Show("Cursor")["visible"]);
            p.Send("click backBtn", "wait 0.3");
            // A skip of 1 asks for a second copy of the same line, so the first one, from the
            // Escape above, cannot satisfy this wait.
            p.WaitFor(l => l == "Scenes: PositionCheck, Title", 1);
            p.Send("key Escape");
            // Escape on the title ends the player by itself, so Quit is given null and only waits
            // for the exit.
            Assert.True(p.Quit(null));

            // The restart reuses the folder, so the licence is accepted again before the exit
            // button is clicked.
            p.StartAccepted("click exitButton");
            Assert.True(p.Quit(null));
        }
    }

    [Fact]
    public void LanguageButtonSwitchesLabelsAndSprite()
    {
        using (var p = new PlayerRun("T1"))
        {
            p.StartPositionCheck();
            Assert.Equal("左右位置", p.Show("dataText0")["text"]);
            Assert.Equal("JP", p.Show("_translateButton_Image")["sprite"]);
            p.Send("click _translate_Button");
            Assert.Equal("Width", p.Show("dataText0")["text"]);
            Assert.Equal("Height", p.Show("profileText3")["text"]);
            Assert.Equal("Drag the mouse to change the viewpoint.", p.Show("drag3DCamText")["text"]);
            Assert.Equal("EN", p.Show("_translateButton_Image")["sprite"]);
            p.Quit();
        }
    }

    [Fact]
    public void DraggingTurnsTheCameraRig()
    {
        using (var p = new PlayerRun("T1"))
        {
            // A drag of 50 to the right and 30 down is expected to give 5 about y and 3 about x.
            p.StartPositionCheck("mouse 100 100", "drag 150 130");
            Assert.Equal("(3.00, 5.00, 0.00)", p.Show("camAroundObj")["rotation"]);
            p.Quit();
        }
    }

    [Fact]
    public void GazeTrailKeyAndQuickMuteInThePositionCheckAreSaved()
    {
        using (var p = new PlayerRun("T1"))
        {
            // The first B press mutes BGM only, setting its mixer level to -80 and saving
            // mixer_mute true in its profile.
            p.StartPositionCheck("key G", "key B", "wait 0.2");
            Assert.Equal("-80.00", p.Show("aud_mixer")["BGM"]);
            Assert.Equal("1", p.Saved("gazeTraceEnable_Key"));
            Assert.Contains("\"mixer_mute\":true", p.Saved("AUDIO_PROFILE_BGM"));
            Assert.Equal("muteState1", p.Show("muteState_Button")["sprite"]);
            // A second press moves the mute on to SE and unmutes BGM, and both profiles are saved
            // again.
            p.Send("key B", "wait 0.2");
            Assert.Equal("-80.00", p.Show("aud_mixer")["SE"]);
            Assert.Contains("\"mixer_mute\":true", p.Saved("AUDIO_PROFILE_SE"));
            Assert.Contains("\"mixer_mute\":false", p.Saved("AUDIO_PROFILE_BGM"));
            // The title's text must show the gaze trail as On, from the setting saved by the G
            // key.
            p.Send("key Escape", "wait 0.3");
            Assert.Equal("On", p.Show("enable_Txt")["text"]);
            p.Quit();
        }
    }

    /// <summary>EP_ExeAwake, in a scene of its own in place of Exe_Awake, in this process.</summary>
    [Fact]
    public void WpfHelperStartsAndTogglesOnX()
    {
        using (var p = new PlayerRun("T1"))
        {
            Image image = null;
            // The PlayerRun constructor deletes Player_Data, so it is made again before
            // Engine.Init is given it as the data folder.
            Directory.CreateDirectory(Path.Combine(p.Root, "Player_Data"));
            Engine.Init(Path.Combine(p.Root, "Player_Data"), Path.Combine(p.Root, "Saves"));
            // The scene is built from a delegate. The button carries the exe_awake tag and an
            // Image whose color the script changes.
            Engine.AddScene("Test", () =>
            {
                new GameObject("EP_ExeAwake").AddComponent<EP_ExeAwake>();
                var button = new GameObject("gazeBtn") { tag = "exe_awake" };
                image = button.AddComponent<Image>();
                button.AddComponent<Button>();
            });
            // On start the helper program is launched and the button is dimmed to 0.3 grey.
            Engine.Start();
            Assert.EndsWith("EyeMoTMouse_Wpf.exe", EP_ExeAwake.cmdprocess.StartInfo.FileName);
            Assert.Equal(new Color(0.3f, 0.3f, 0.3f, 1f), image.color);
            // One frame after X is pressed, the flag is set, the button is white again and the
            // helper process is still running.
            Engine.PressKey(KeyCode.X);
            Engine.Frame(0.02f);
            Assert.True(EP_ExeAwake.X_Push);
            Assert.Equal(new Color(1f, 1f, 1f, 1f), image.color);
            Assert.False(EP_ExeAwake.cmdprocess.HasExited);
            // After Application.Quit, one more frame is expected to leave no helper process held.
            Application.Quit();
            Engine.Frame(0.02f);
            Assert.Null(EP_ExeAwake.cmdprocess);
        }
    }
}
