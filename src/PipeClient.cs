/*
 * On startup, sends one line over the local named pipe and logs the single line that comes back,
 * blocking until it does.
 */
using System.IO.Pipes;
using System.IO;
using UnityEngine;

public class PipeClient : MonoBehaviour
{
    void Start()
    {
        using (NamedPipeClientStream client = new NamedPipeClientStream(".", "MyUniquePipe", PipeDirection.InOut))
        {
            client.Connect();

            using (StreamReader reader = new StreamReader(client))
            using (StreamWriter writer = new StreamWriter(client))
            {
                // Flushing on each write sends the greeting before ReadLine waits for the reply.
                writer.AutoFlush = true;
                writer.WriteLine("Hello from Unity Client!");

                string response = reader.ReadLine();
                Debug.Log("Server response: " + response);
            }
        }
    }
}
