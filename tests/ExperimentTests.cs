/*
 * xUnit tests that load an experiment scene, start it through its Start button and drive it frame
 * by frame. They then check the panels, the herder, the target and the CSV files the trials write.
 * Experiment gives every test its own temporary dataPath, so file counts start from an empty
 * folder. Input is static, so the test that sets keys or mouse X resets them afterwards.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ExperimentTests
{
    /// <summary>
    /// The header has twenty comma-separated columns, and index 18 is targetcontained.
    /// </summary>
    const string Header = "P1xpos,P1ypos,P1zpos,P1Heading,Targetxpos,Targetypos,Targetzpos,Targetxvel,Targetyvel,Targetzvel,"
        + "Containmentxpos,Containmentypos,Containmentzpos,W,A,S,D,Heading,targetcontained,trialtime";

    // the experiment's scene, started, with its CSV files going to a folder of the test's own
    static dynamic Experiment(string scene)
    {
        Scenes.Register();
        Application.dataPath = Path.Combine(Path.GetTempPath(), "herding-tests-" + Guid.NewGuid());
        SceneManager.LoadScene(scene);
        Engine.Frame();
        return Scenes.experiment;
    }

    static void ClickStart(dynamic game, string participantId = "P1")
    {
        GameObject field = game.participantidfield;
        field.GetComponent<TMP_InputField>().text = participantId;
        game.OnStartButtonClicked();
    }

    static string[] CsvFiles() => Directory.GetFiles(Application.dataPath + "/OutData/CSV").OrderBy(f => f).ToArray();

    [Theory]
    [InlineData(Scenes.ExpOne)]
    [InlineData(Scenes.ExpTwo)]
    public void TrialRecordsEachStepAndEndsInTheContainmentArea(string scene)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // Under de-DE a float prints as 0,5, so this checks that every data line still splits into
        // exactly 20 fields.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE"); // a decimal comma must not split the columns
        dynamic game = Experiment(scene);
        ClickStart(game);
        Assert.True(game.resetPanel.activeSelf);
        Engine.Run(2.5f);
        Assert.False(game.resetPanel.activeSelf);
        Assert.True(game.InstructionsPanel.activeSelf);
        Assert.True(game.herderAgent.GetComponent<Herder_PlayerController>().active);

        string file = Assert.Single(CsvFiles());
        Assert.StartsWith("FWHerding_PartP1_trialOrderNumber01_trialIdentifier0", Path.GetFileName(file));
        string[] lines = File.ReadAllLines(file);
        Assert.Equal(Header, lines[0]);
        Assert.InRange(lines.Length - 1, 24, 26);
        Assert.All(lines.Skip(1), line => Assert.Equal(20, line.Split(',').Length));
        CultureInfo.CurrentCulture = culture;

        Rigidbody target = game.targetObject;
        // The target is set near the centre and given 30 frames. The last row must then record
        // True, the herder must stop and the reset panel must return.
        target.position = new Vector3(1f, 0.2f, -1f);
        Engine.Run(0.6f);
        Assert.Equal("True", File.ReadAllLines(file).Last().Split(',')[18]);
        Assert.False(game.herderAgent.GetComponent<Herder_PlayerController>().active);
        Assert.True(game.resetPanel.activeSelf);
        Engine.Run(2f);
        Assert.Equal(2, CsvFiles().Length);
        Assert.Contains("_trialOrderNumber02_", CsvFiles()[1]);
    }

    [Fact]
    public void GameOverPanelShowsAfterTrial25()
    {
        dynamic game = Experiment(Scenes.ExpOne);
        ClickStart(game);
        Rigidbody target = game.targetObject;
        // Each round waits 2.1 s (105 frames) for the trial to begin, then drops the target at the
        // origin and gives it 0.6 s. The game-over panel must appear only after the 25th round.
        for (int trial = 1; trial <= 25; trial++)
        {
            Engine.Run(2.1f);
            Assert.False(game.gameOverPanel.activeSelf);
            target.position = Vector3.zero;
            Engine.Run(0.6f);
        }
        Assert.True(game.gameOverPanel.activeSelf);
        Assert.Equal(25, CsvFiles().Length);
        // Three more seconds must produce no 26th file, so no trial starts once the game is over.
        Engine.Run(3f);
        Assert.Equal(25, CsvFiles().Length);
    }

    [Fact]
    public void HerderMovesWithTheKeysOnlyWhileActive()
    {
        dynamic game = Experiment(Scenes.ExpOne);
        Transform herder = game.herderAgent;
        Input.keysHeld.Add(KeyCode.W);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(0f, 1f, 0f), herder.position);
        Input.keysHeld.Clear();

        ClickStart(game);
        Engine.Run(2.1f);
        Rigidbody target = game.targetObject;
        herder.position = target.position + new Vector3(30f, 0f, 30f);
        // The four directions are computed once, from the heading before the loop. One second on a
        // key is expected to cover 5 units, that is 5 units per second.
        foreach ((KeyCode key, Vector3 direction) in new[] { (KeyCode.W, herder.forward), (KeyCode.S, -herder.forward), (KeyCode.D, herder.right), (KeyCode.A, -herder.right) })
        {
            Vector3 start = herder.position;
            Input.keysHeld.Add(key);
            Engine.Run(1f);
            Input.keysHeld.Clear();
            Assert.True(Vector3.Distance(start + direction * 5f, herder.position) < 0.01f, key + " moved to " + herder.position);
        }

        float heading = herder.eulerAngles.y;
        Input.mouseX = 0.5f;
        Engine.Run(1f);
        Input.mouseX = 0f;
        // Holding mouse X at 0.5 for 50 frames should add 25° to the heading. The % 360 allows for
        // wrapping past 360, and the comparison is to 2 decimal places.
        Assert.Equal((heading + 25f) % 360f, herder.eulerAngles.y, 2);
    }

    [Fact]
    public void TargetFleesANearHerderAndStandsOtherwise()
    {
        dynamic game = Experiment(Scenes.ExpOne);
        Transform herder = game.herderAgent;
        Rigidbody target = game.targetObject;
        target.position = new Vector3(20f, 0.2f, 20f);
        herder.position = new Vector3(17f, 1f, 20f);
        Engine.Run(0.5f);
        Assert.Equal(new Vector3(20f, 0.2f, 20f), target.position);

        target.GetComponent<TargetMovement_Controller>().active = true;
        Engine.Frame();
        // The herder lies straight along −x from the target, so the push is purely along +x. The
        // Rigidbody step in the same frame already carries the target past x = 20.
        Assert.True(target.velocity.x > 1f && Mathf.Abs(target.velocity.z) < 1e-4f);
        Assert.True(target.position.x > 20f);

        herder.position = new Vector3(-20f, 1f, 20f);
        Engine.Frame();
        // At 40 units away the herder is outside the default flight distance of 8, so the velocity
        // falls back to zero.
        Assert.Equal(Vector3.zero, target.velocity);
    }

    [Fact]
    public void SaveDataWritesOnlyWhileARecordingIsOpen()
    {
        // The trailing slash is needed because InitializeDataRecording joins the folder and file
        // name by plain concatenation.
        string folder = Path.Combine(Path.GetTempPath(), "herding-tests-" + Guid.NewGuid()) + "/";
        Directory.CreateDirectory(folder);
        DataRecorder recorder = new GameObject().AddComponent<DataRecorder>();
        // The writer is still null before InitializeDataRecording, so this call writes nothing.
        recorder.SaveData("before");
        Assert.Empty(Directory.GetFiles(folder));

        recorder.InitializeDataRecording("trial", folder, "header");
        recorder.SaveData("row");
        recorder.StopDataRecording();
        recorder.SaveData("after");
        Assert.Equal(new[] { "header", "row" }, File.ReadAllLines(folder + "trial.csv"));
    }
}
