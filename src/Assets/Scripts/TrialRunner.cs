/*
 * Start runs as a coroutine that walks the chosen trial file one line at a time. For each line it
 * loads the line into the iniDataReader and places the players, agents, animals and obstacles from
 * its settings. It then switches on as many herders as the line asks for, waits the trial's
 * length, and switches every herder off before the next line.
 */
using System.Collections;
using UnityEngine;

// the herding scene's start: reads the trial file chosen in the lobby and runs its trial lines in order
public class TrialRunner : MonoBehaviour
{
    public Herd_Functions herdFunctions;
    public Herder_PlayerController[] playerHerders;
    public Herder_DMPController[] agentHerders;
    public GameObject Obstacles;

    IEnumerator Start()
    {
        yield return null; // after the herders' own Start, which turns them off
        iniDataReader reader = GetComponent<iniDataReader>();
        int lastLine = reader.ImportIniData(NetworkManager.instance.iniFileName);
        for (int line = 1; line <= lastLine; line++) // line 0 is the header
        {
            reader.GetIniData(line);
            iniTrialInfo trial = reader.trialInfo;
            // Settings and herders pair up by index, so a line asking for more players, agents,
            // targets or obstacles than the scene holds throws.
            for (int i = 0; i < trial.num_players; i++)
            {
                Place(playerHerders[i].transform, reader.herderPlayerSettings[i]);
            }
            for (int i = 0; i < trial.num_herderagents; i++)
            {
                Place(agentHerders[i].transform, reader.herderAgentSettings[i]);
                agentHerders[i].modelSettings = reader.modelSettings;
            }

            // All animals are hidden first, so animals left over from a larger previous trial do
            // not stay on the field.
            herdFunctions.DisplayAllAnimals(false);
            for (int i = 0; i < trial.num_targets; i++)
            {
                herdFunctions.DisplayAnimal(i, true);
                herdFunctions.MoveAnimalToLocation(i, new Vector3(reader.targetSettings[i].xpos, 0f, reader.targetSettings[i].zpos));
            }
            for (int i = 0; i < trial.num_obstacles; i++)
            {
                Transform obstacle = Obstacles.transform.GetChild(i);
                obstacle.position = new Vector3(reader.obstacleSettings[i].xpos, obstacle.position.y, reader.obstacleSettings[i].zpos);
            }

            SetHerdersActive(trial.num_players, trial.num_herderagents);
            // The engine rounds this wait to whole frames, so a 2.5 s trial lasts 125 frames.
            yield return new WaitForSeconds(trial.trial_length);
            SetHerdersActive(0, 0);
        }
    }

    void Place(Transform herder, iniHerderSettings settings)
    {
        herder.position = new Vector3(settings.xpos, herder.position.y, settings.zpos);
        herder.rotation = Quaternion.Euler(0f, settings.heading_angle, 0f);
    }

    void SetHerdersActive(int numPlayers, int numAgents)
    {
        for (int i = 0; i < playerHerders.Length; i++)
        {
            playerHerders[i].active = i < numPlayers;
        }
        for (int i = 0; i < agentHerders.Length; i++)
        {
            agentHerders[i].active = i < numAgents;
        }
    }
}
