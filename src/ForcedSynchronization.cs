/*
 * Adapts an AuthenticatedClient to Pollable, forwarding Poll when a client was given.
 */
using UnityEngine;
using Drasania.Net;

public class ForcedSynchronization : Pollable
{
	private AuthenticatedClient client;

	public ForcedSynchronization(AuthenticatedClient client)
	{
		this.client = client;
	}

	public void Poll()
	{
		if (client != null)
			client.Poll();
	}
}
