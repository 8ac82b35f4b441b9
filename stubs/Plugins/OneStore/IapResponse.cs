// Stand-in for the ONE store IAP plugin's response classes (IapResponse), which src/OneStore.cs
// reads with JsonUtility: plain serializable data; no store answers here.
using System;
using System.Collections.Generic;

public class IapResponse
{
	[Serializable]
	public class Product
	{
		public string id;
		public string name;
		public string price;
	}

	[Serializable]
	public class Result
	{
		public string receipt;
		public string txid;
		public List<Product> product;
	}

	[Serializable]
	public class Response
	{
		public string method;
		public Result result;
	}
}
