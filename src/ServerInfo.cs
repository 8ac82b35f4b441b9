/*
 * Plain holder for a server address string and port number.
 */
using UnityEngine;

public class ServerInfo
{
    public string addr;
    public int port;
}
