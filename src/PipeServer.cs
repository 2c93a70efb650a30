/*
 * On startup, waits for one client on the named pipe, logs its first line and answers with one
 * line.
 */
using System.IO.Pipes;
using System.IO;
using UnityEngine;

public class PipeServer : MonoBehaviour
{
    void Start()
    {
        using NamedPipeServerStream server = new NamedPipeServerStream("MyUniquePipe", PipeDirection.InOut);
        Debug.Log("Waiting for client...");
        // Blocks Start, and so the frame, until a client connects.
        server.WaitForConnection();

        using StreamReader reader = new StreamReader(server);
        using StreamWriter writer = new StreamWriter(server);
        writer.AutoFlush = true;

        string message = reader.ReadLine();
        Debug.Log("Client says: " + message);

        writer.WriteLine("Hello from Unity Server!");
    }
}
