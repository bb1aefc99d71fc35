using System.Collections.Generic;
using Velnorel.MiniJSON;

/// <summary>
/// Facebook Graph API paths and the parsing of their JSON answers.
/// </summary>
public static class FBUtils
{
	/// <summary>
	/// A Graph path for the user's picture; redirect=false makes the answer JSON holding the
	/// picture's URL rather than the image itself.
	/// </summary>
	public static string GetPictureURL(string facebookID, int width, int height)
	{
		return "/" + facebookID + "/picture?width=" + width + "&height=" + height + "&redirect=false";
	}

	/// <summary>
	/// The profile's top-level string fields (id, first_name, ...); empty when the answer is not a
	/// JSON object.
	/// </summary>
	public static Dictionary<string, string> DeserializeJSONProfile(string response)
	{
		Dictionary<string, string> profile = new Dictionary<string, string>();
		Dictionary<string, object> responseObject = Json.Deserialize(response) as Dictionary<string, object>;
		if (responseObject != null)
		{
			foreach (KeyValuePair<string, object> field in responseObject)
			{
				if (field.Value is string)
				{
					profile[field.Key] = (string)field.Value;
				}
			}
		}
		return profile;
	}

	/// <summary>
	/// data.url of a picture answer, or null when it has none.
	/// </summary>
	public static string DeserializePictureURLString(string response)
	{
		Dictionary<string, object> responseObject = Json.Deserialize(response) as Dictionary<string, object>;
		object data;
		object url;
		if (responseObject != null && responseObject.TryGetValue("data", out data) &&
			data is Dictionary<string, object> && ((Dictionary<string, object>)data).TryGetValue("url", out url))
		{
			return url as string;
		}
		return null;
	}
}
