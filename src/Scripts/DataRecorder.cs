using System.IO;
using UnityEngine;

// writes one CSV file per trial: the header, then a line each time SaveData is called while it is open
public class DataRecorder : MonoBehaviour
{
    StreamWriter writer;

    public void InitializeDataRecording(string fileName, string folder, string header)
    {
        writer = new StreamWriter(folder + fileName + ".csv") { AutoFlush = true };
        writer.WriteLine(header);
    }

    public void SaveData(string line)
    {
        writer?.WriteLine(line);
    }

    public void StopDataRecording()
    {
        writer?.Close();
        writer = null;
    }
}
