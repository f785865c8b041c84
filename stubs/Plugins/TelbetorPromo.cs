// Stands in for the publisher's Telbetor promo plug-in (TelbetorPromo), which only reports the request.
using UnityEngine;

public static class TelbetorPromo
{
	public static void RequestTelbetorPromo()
	{
		Debug.Log("[promo] request Telbetor promo");
	}
}
