/*
 * Loads a CSV trial file from the iniData folder under the application's data path and turns one
 * chosen line into trial, herder, target, obstacle and model settings. ImportIniData must run
 * first: it stores the split lines and returns the index of the last usable line. GetIniData then
 * parses a given line by walking a single field cursor through its comma-separated values. How
 * many fields each section takes depends on counts read earlier in the same line, so the columns
 * must follow that order exactly. The small classes below hold the parsed values, with defaults
 * where they are set.
 */
using System.Collections.Generic;
using UnityEngine;
using System;
using System.IO;
using System.Globalization;

public class iniDataReader : MonoBehaviour
{
    string filePath;
    string[] iniFileLines;
    bool iniDataImported;

    public iniTrialInfo trialInfo;
    public List<iniHerderSettings> herderPlayerSettings, herderAgentSettings;
    public List<iniTargetSettings> targetSettings;
    public List<iniObstacleSettings> obstacleSettings;
    public iniModelSettings modelSettings;

    /// <summary>
    /// Returns 0 when the file cannot be read, the same value as for a one-line file, so only
    /// iniDataImported tells the two cases apart.
    /// </summary>
    public int ImportIniData(string iniFileName)
    {
        int iniFileLines_EndIndex = 0;
        filePath = "iniData/" + iniFileName;

        try
        {
            string fileContents;
            using (var sr = new StreamReader(Application.dataPath+"/"+filePath))
            {
                fileContents = sr.ReadToEnd();
            }
            // "\n"[0] is the newline char, so lines are split on \n alone, and a \r before it
            // stays at the end of each line.
            iniFileLines = fileContents.Split("\n"[0]);
            Debug.Log("ini data Read - good to go");
            iniDataImported = true;

            iniFileLines_EndIndex = iniFileLines.Length - 1;
            // A last piece shorter than 2 characters, such as the empty string after a final
            // newline, is dropped. For example, "a\nb\n" splits into 3 pieces, so end index 2
            // becomes 1.
            if(iniFileLines[iniFileLines_EndIndex].Length < 2)
            {
                iniFileLines_EndIndex--;
            }
            Debug.Log(iniFileLines_EndIndex);
        }
        catch
        {
            Debug.Log("!! ini file could not be read/found !!");
            iniDataImported = false;
        }

        return iniFileLines_EndIndex;

    }

    /// <summary>
    /// Expects fields in this order: trialID, cond_info, trial_length, then the counts of players,
    /// agents, targets and obstacles. Next come 3 values per player and per agent (x, z, heading)
    /// and 2 per target and per obstacle (x, z). The 16 model values follow only if there are
    /// agents. For example, 1 player, 1 agent, 1 target and 0 obstacles need 7 + 3 + 3 + 2 + 16 =
    /// 31 fields. Extra fields are ignored, and too few throw an index exception.
    /// </summary>
    public void GetIniData(int lineNum)
    {

        Debug.Log(iniFileLines[lineNum]);

        string[] lineContents = iniFileLines[lineNum].Split(',');
        int contentIndex = 0;
        trialInfo = new iniTrialInfo();
        trialInfo.trialID = lineContents[contentIndex]; contentIndex++;
        trialInfo.cond_info = lineContents[contentIndex]; contentIndex++;
        // Integers are parsed with the current culture; the floats below use the invariant
        // culture, so a dot is the decimal separator.
        trialInfo.trial_length = int.Parse(lineContents[contentIndex]); contentIndex++;
        
        trialInfo.num_players = int.Parse(lineContents[contentIndex]); contentIndex++;
        trialInfo.num_herderagents = int.Parse(lineContents[contentIndex]); contentIndex++;

        trialInfo.num_targets = int.Parse(lineContents[contentIndex]); contentIndex++;
        trialInfo.num_obstacles = int.Parse(lineContents[contentIndex]); contentIndex++;
        // The lists are created anew on every call, sized to the counts just read.
        herderPlayerSettings = new List<iniHerderSettings>(trialInfo.num_players);
        for(int i = 0; i < trialInfo.num_players; i++)
        {
            iniHerderSettings heder_settings = new iniHerderSettings();
            heder_settings.xpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture);  contentIndex++;
            heder_settings.zpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            heder_settings.heading_angle = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            herderPlayerSettings.Add(heder_settings);
        }

        herderAgentSettings = new List<iniHerderSettings>(trialInfo.num_herderagents);
        for (int i = 0; i < trialInfo.num_herderagents; i++)
        {
            iniHerderSettings heder_settings = new iniHerderSettings();
            heder_settings.xpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            heder_settings.zpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            heder_settings.heading_angle = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            herderAgentSettings.Add(heder_settings);
        }

        targetSettings = new List<iniTargetSettings>(trialInfo.num_targets);
        for (int i = 0; i < trialInfo.num_targets; i++)
        {
            iniTargetSettings target_settings = new iniTargetSettings();
            target_settings.xpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            target_settings.zpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            targetSettings.Add(target_settings);
        }

        obstacleSettings = new List<iniObstacleSettings>(trialInfo.num_obstacles);
        for (int i = 0; i < trialInfo.num_obstacles; i++)
        {
            iniObstacleSettings obstle_settings = new iniObstacleSettings();
            obstle_settings.xpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            obstle_settings.zpos = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            obstacleSettings.Add(obstle_settings);
        }

        // Without agents no model values are read, and modelSettings keeps whatever it held
        // before.
        if(trialInfo.num_herderagents > 0) // agent model parameters
        {
            modelSettings = new iniModelSettings();
            modelSettings.offSet = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.stopping_distance = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.b = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.k_g = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c1_g = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c2_g = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.k_t = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c3_t = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c4_t = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c5_t = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.k_c = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c6_c = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c7_c = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.k_o = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c8_o = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;
            modelSettings.c9_o = float.Parse(lineContents[contentIndex], CultureInfo.InvariantCulture); contentIndex++;

        }
        // contentIndex now equals the number of fields consumed.
        Debug.Log("ini data line read - number of data fields = " + contentIndex);
    }
}

/// <summary>
/// Trial header values; these defaults hold only until GetIniData replaces the object.
/// </summary>
public class iniTrialInfo
{
    public string trialID = "1";
    public string cond_info = "999";
    public int trial_length = 60;
    public int num_players = 1;
    public int num_herderagents;
    public int num_targets = 1;
    public int num_obstacles;
}

/// <summary>
/// Start position in x and z and the heading angle for one human or agent herder.
/// </summary>
public class iniHerderSettings
{
    public float xpos;
    public float zpos;
    public float heading_angle;
}

public class iniTargetSettings
{
    public float xpos;
    public float zpos;
}

public class iniObstacleSettings
{
    public float xpos;
    public float zpos;
}

/// <summary>
/// Gains and decay rates of the herder steering model, with defaults used when no file line
/// supplies them. In Herder_DMPController, offSet pushes the goal and b damps turning. k_g, c1_g
/// and c2_g weight the goal term, k_t, c3_t and c4_t the herd animals, k_c, c6_c and c7_c the
/// origin, and k_o, c8_o and c9_o the obstacles.
/// </summary>
public class iniModelSettings
{
    public float offSet = 6.5f;
    public float stopping_distance = 10f;

    public float b = 1f;
    public float k_g = 45f;
    public float c1_g = 1f;
    public float c2_g = 1f;

    public float k_t = 198f;
    public float c3_t = 1.25f;
    public float c4_t = 0.05f;
    public float c5_t = 0.8f;

    public float k_c = 198f;
    public float c6_c = 0.3f;
    public float c7_c = 0.2f;

    public float k_o = 198f;
    public float c8_o = 0.3f;
    public float c9_o = 0.2f;
}
