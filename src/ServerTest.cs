/*
 * Holds server address settings and an array with one State per index. SetContactState writes an
 * entry of that array. Start and Update are empty, and the PACKET values are fixed numeric IDs.
 */
using UnityEngine;



public class ServerTest : MonoBehaviour {

	enum State
	{
		LOGIN,
		CONNECTED,
		ENTER,
		GAMEPLAY,
		FAIL,
	}

	enum PACKET
	{
		server_version = 2,
		create_account_result = 92,
		login_account_result = 94,
		create_actor = 3,
		load_complete = 46,
	}


	public int m_TestCount;


	public bool m_Localhost;
	public string m_Address;
	public ushort m_Port;
	public bool m_SecureWebsocket;
	State[] m_ContactState;

	public bool m_ReconnectState;


	

	// Use this for initialization
	void Start () {
		
	
	}
	
	// Update is called once per frame
	void Update () {


	}


	void SetContactState(int index, State state) {
		m_ContactState[index] = state;
	}
}
