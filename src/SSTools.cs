/*
 * A stateless collection of static helpers: transform and collider traversal, ballistic and Bezier
 * math, and typed readers for loosely typed dictionaries that convert long, int, float, double or
 * string values. It also covers time formatting, password-based AES encryption with Base64 text,
 * and hashing and encoding helpers. The methods are independent of each other. GetDictFloat defers
 * to GetFloat, and the public string Encrypt and Decrypt wrap private byte-array versions. The
 * only shared data are the read-only colors and the hex digit table.
 */
using UnityEngine;
using System.Collections;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Security.Cryptography;

public class SSTools
{
	public delegate void CallbackArg(object arg);
	public delegate bool IsCallbackArg(object arg);
	public delegate void Callback();

	public static readonly Color orange = new Color(1, 0.55f, 0);
	public static readonly Color darkgreen = new Color(0, 0.67f, 0);
    /// <summary>
    /// Indexed by a 4-bit value from 0 to 15 to give its uppercase hex digit.
    /// </summary>
    private static char[] gHexMap = new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9', 'A', 'B', 'C', 'D', 'E', 'F' };
	public static void CopyMaterial(Material destination, Material source)
	{
		destination.shader = source.shader;
		destination.CopyPropertiesFromMaterial(source);
	}
	public static string GetHexString(byte[] buf)
	{
		// Each byte becomes two characters, high nibble first, so the bytes 0x3C and 0x05 give
		// "3C05".
		StringBuilder sb = new StringBuilder(buf.Length * 2);
		for(int i=0; i<buf.Length; ++i)
		{
			sb.Append(gHexMap[(buf[i]>>4)&0x0f]);
            sb.Append(gHexMap[(buf[i])&0x0f]);
		}
		return sb.ToString();
	}

	/// <summary>
	/// Returns the launch velocity at an elevation of angle degrees that makes a body under
	/// Physics.gravity pass through target. It uses v² = g·d²·(tan²θ+1) / (2·(d·tanθ − h)), where d
	/// is the horizontal distance and h the height difference. Example: d = 10, h = 0, θ = 45° and
	/// g = 9.81 give v² = 9.81·100·2/20 = 98.1, so v ≈ 9.9 along a 45° upward direction.
	/// </summary>
	public static Vector3 GetProjectileSpeed(Vector3 target, Vector3 origin, float angle)
	{
		Vector3 direction = target - origin;	// get target direction
		float yOffset = direction.y;			// get height above floor plane
		direction.y = 0;						// zero elevation
		float xzOffset = direction.magnitude;	// get distance to centre

		float angleRad = angle * Mathf.Deg2Rad;	// convert elevation to rads
		float tanAngle = Mathf.Tan(angleRad);	// get the gradient of trajectory
		direction.y = xzOffset * tanAngle;		// apply elevation to direction

		// if it cant reach the target, do a standard shot
		if(direction.y < yOffset)
		{
			// Here d·tanθ is below h, so the denominator above would be negative. A fixed speed of
			// 2 along the aimed direction is returned instead.
			return 2f * direction.normalized;
		}

		// calculate the velocity needed to throw the object to the target at specified angle.
		float speed = (Physics.gravity.magnitude * Mathf.Pow(xzOffset, 2f) * (Mathf.Pow(tanAngle, 2) + 1))
						/ (2f * (xzOffset * tanAngle - yOffset));
		float result = Mathf.Sqrt(speed);

		return result * direction.normalized;	//resultant velocity vector
	}

	
	/// <summary>
	/// Angle between the offset and its horizontal projection, signed by whether the target is
	/// above or below. (1,1,0) gives 45 and (1,−1,0) gives −45.
	/// </summary>
	public static float ElevationAngle(Vector3 target, Vector3 origin)
	{
		Vector3 dir = target - origin;
		Vector3 dirxz = new Vector3(dir.x, 0, dir.z);
		float angle = Vector3.Angle(dir, dirxz);
		if(angle > 90)
		{
			angle -= 90;
		}
		else if(angle < -90)
		{
			angle -= 90;
		}
		if(dir.y < 0)
		{
			angle = -angle;
		}
		return angle;
	}

	/// <summary>
	/// Only the first Collider on each object is used, and only if it is enabled. With recursive
	/// set, every descendant is visited depth first.
	/// </summary>
	public static void IgnoreCollision(GameObject go, Collider col, bool ignore = true, bool recursive = true)
	{
		Collider goCol = go.GetComponent<Collider>();
		if(goCol != null && goCol.enabled)
		{
			Physics.IgnoreCollision(goCol, col,  ignore);
		}
		if(recursive)
		{
			Transform tf = go.transform;
			for(int i=0; i<tf.childCount; ++i)
			{
				IgnoreCollision(tf.GetChild(i).gameObject, col, ignore, recursive);
			}
		}
	}

	/// <summary>
	/// Depth-first search that tests each child's name before descending into it and returns the
	/// first match. The parent itself is never tested, and null means no match.
	/// </summary>
	public static Transform FindChildTransform(string name, Transform parent, bool recursion = true)
	{
		for(int i=0; i<parent.childCount; ++i)
		{
			Transform t = parent.GetChild(i);
			if(t.name == name)
			{
				return t;
			}
			if(recursion && t.childCount > 0)
			{
				Transform tdescendant = FindChildTransform(name, t, true);
				if(tdescendant != null)
				{
					return tdescendant;
				}
			}
		}
		return null;
	}

	public static Vector3 GetQuadradicBezierArc(Vector3 p0, Vector3 p1, Vector3 c, float t)
	{
		// At t = 0 this gives p0, at t = 1 it gives p1, and at t = 0.5 it gives 0.25·p0 + 0.5·c +
		// 0.25·p1; c pulls the arc but is not on it.
		return Mathf.Pow(1f-t,2)*p0 + 2*t*(1.0f-t)*c+Mathf.Pow(t,2)*p1;
	}

	public static Transform GetRootTransform(Transform tf)
	{
		while(tf.parent != null)
		{
			tf = tf.parent;
		}
		return tf;
	}

    /// <summary>
    /// A null dictionary or a missing key gives 0. A long is cast down, which drops its high bits
    /// in an unchecked context. A float or double is rounded to the nearest integer, and a double
    /// goes through float first. Strings are parsed. Any other type, such as bool, becomes null
    /// under "as string", so TryParse fails and 0 is returned.
    /// </summary>
    public static int GetDictInt(string key, System.Collections.IDictionary dict)
	{
		if(dict == null) return 0;
		if(dict.Contains(key))
		{
			object objvalue = dict[key];
			if(objvalue is long)
			{
				return (int)((long)objvalue);
			}
			else if(objvalue is int)
			{
				return (int)(objvalue);
			}
			else if(objvalue is float)
			{
				return Mathf.RoundToInt((float)objvalue);
			}
			else if(objvalue is double)
			{
				return Mathf.RoundToInt((float)(double)objvalue);
			}
			else
			{
				int intv;
				if(int.TryParse(objvalue as string, out intv)) return intv;
				return 0;
			}
		}
		return 0;
	}

	/// <summary>
	/// Only long, int and numeric strings convert. A float or double falls through to the string
	/// branch and gives 0.
	/// </summary>
	public static long GetDictLong(string key, System.Collections.IDictionary dict)
	{
		if(dict == null) return 0;
		if(dict.Contains(key))
		{
			object objvalue = dict[key];
			if(objvalue is long)
			{
				return (long)objvalue;
			}
			else if(objvalue is int)
			{
				return (long)(int)objvalue;
			}
			else
			{
				long lgv;
				if(long.TryParse(objvalue as string, out lgv)) return lgv;
				return 0;
			}
		}
		return 0;
	}

	public static float GetDictFloat(string key, System.Collections.IDictionary dict)
	{
		if(dict == null) return 0.0f;
		if(dict.Contains(key))
		{
			object objvalue = dict[key];
			return GetFloat(objvalue);
		}
		return 0.0f;
	}

	public static string GetDictString(string key, System.Collections.IDictionary dict)
	{
		// A missing key gives string.Empty, but a key whose value is not a string gives null.
		if(dict == null) return string.Empty;
		if(dict.Contains(key))
		{
			string strvalue = dict[key] as string;
			return strvalue;
		}
		return string.Empty;
	}

	/// <summary>
	/// Numeric types are checked before strings. Strings are parsed by float.TryParse with the
	/// current culture, and anything unparsable gives 0.
	/// </summary>
	public static float GetFloat(object val)
	{
		if(val is double)
		{
			return (float)((double)val);
		}
		else if(val is float)
		{
			return (float)val;
		}
		else if(val is long)
		{
			return (long)val;
		}
		else if(val is int)
		{
			return (int)val;
		}
		else
		{
			float fv;
			if(float.TryParse(val as string, out fv))return fv;
			return 0.0f;
		}
	}

    /// <summary>
    /// A nonzero int or long counts as true. Strings must read "true" or "false" in any letter
    /// case, and any other value gives false.
    /// </summary>
    public static bool GetDictBool(string key, System.Collections.IDictionary dict)
    {
		if(dict == null) return false;
        if (dict.Contains(key))
        {
            object objvalue = dict[key];
			if(objvalue is bool)
			{
				return (bool)objvalue;
			}
			else if(objvalue is int)
			{
				return (((int)objvalue) == 0)?false:true;
			}
			else if(objvalue is long)
			{
				return (((long)objvalue) == 0)?false:true;
			}
			else
			{
				bool boolv;
				if(bool.TryParse(objvalue as string, out boolv)) return boolv;
				return false;
			}
        }
        return false;
    }
	/// <summary>
	/// Only nonzero parts are written, with singular or plural units. 3661 gives "1 hour 1 minute 1
	/// second", 120 gives "2 minutes", and 0 gives an empty string.
	/// </summary>
	public static string FormatTime(int secs)
	{
		int inTime = secs;
		int hours = inTime/3600;
		int minutes = (inTime%3600)/60;
		int seconds = inTime%60;
		string realTimeStr = string.Empty;
		if(hours > 0)
		{
			realTimeStr = realTimeStr + hours.ToString();
			if(hours == 1)
			{
				realTimeStr = realTimeStr + " hour";
			}
			else
			{
				realTimeStr = realTimeStr + " hours";
			}
		}
		if(minutes > 0)
		{
			if(realTimeStr.Length > 0)
			{
				realTimeStr = realTimeStr + " ";
			}
			realTimeStr = realTimeStr + minutes.ToString();
			if(minutes == 1)
			{
				realTimeStr = realTimeStr + " minute";
			}
			else
			{
				realTimeStr = realTimeStr + " minutes";
			}
		}
		if(seconds > 0)
		{
			if(realTimeStr.Length > 0)
			{
				realTimeStr = realTimeStr + " ";
			}
			realTimeStr = realTimeStr + seconds.ToString();
			if(seconds == 1)
			{
				realTimeStr = realTimeStr + " second";
			}
			else
			{
				realTimeStr = realTimeStr + " seconds";
			}
		}
		return realTimeStr;
	}
	
	public static string Encrypt(string input, string password, byte[] salt)
	{
		try
		{
			// UTF-8 bytes are encrypted and then Base64-encoded. Any exception is logged, and the
			// method returns null.
			return Convert.ToBase64String(Encrypt(System.Text.Encoding.UTF8.GetBytes(input), password, salt));
		}
		catch(Exception err)
		{
			Debug.Log(err.Message);
			return null;
		}
	}
	
    private static byte[] Encrypt(byte[] input, string password, byte[] salt)
	{
		// The key and IV come from one PBKDF2 stream: first KeySize/8 bytes for the key, then
		// BlockSize/8 for the IV. The same password and salt therefore always yield the same pair,
		// which Decrypt relies on. Closing the CryptoStream writes the final padded block into ms,
		// so it must happen before ToArray.
		Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
		MemoryStream ms = new MemoryStream();
		Aes aes = new AesManaged();
		aes.Key = pdb.GetBytes(aes.KeySize / 8);
		aes.IV = pdb.GetBytes(aes.BlockSize / 8);
	
		CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write);
		cs.Write(input, 0, input.Length);
		cs.Close();
	
		return ms.ToArray();
	}
	
	public static string Decrypt(string input, string password, byte[] salt)
	{
		try
		{
			byte[] inputBytes = Convert.FromBase64String(input);
			byte[] buffer = Decrypt(inputBytes, password, salt);
			return System.Text.Encoding.UTF8.GetString(buffer, 0, buffer.Length);
		}
		catch(Exception err)
		{
			Debug.Log(err.Message);
			return null;
		}
	}
		
	private static byte[] Decrypt(byte[] input, string password, byte[] salt)
	{	
		// Repeats the same derivation as Encrypt. A wrong password or salt usually makes the
		// padding check fail when the stream closes, and the string overload turns that exception
		// into null.
		Rfc2898DeriveBytes pdb = new Rfc2898DeriveBytes(password, salt);
		MemoryStream ms = new MemoryStream();
		Aes aes = new AesManaged();
		aes.Key = pdb.GetBytes(aes.KeySize / 8);
		aes.IV = pdb.GetBytes(aes.BlockSize / 8);
	
		CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Write);
		cs.Write(input, 0, input.Length);
		cs.Close();
	
		return ms.ToArray();
	}
	public static byte[] GetMD5(string data)
	{
		MD5CryptoServiceProvider x = new MD5CryptoServiceProvider();
		return x.ComputeHash(System.Text.Encoding.UTF8.GetBytes(data));
	}
	public static string GetBase64(byte[] data)
	{
		return System.Convert.ToBase64String(data);
	}
	public static string GetBase64dux(byte[] data)
	{
		string base64text = System.Convert.ToBase64String(data);
		// Standard Base64 with each '/' replaced by '~'; '+' and '=' stay as they are.
		return base64text.Replace('/','~');
	}
	public static byte[] GetBytes(string base64string)
	{
		return Convert.FromBase64String(base64string);
	}
	
	public static void PlayOneShot(AudioSource audio, AudioClip clip)
	{
		// The volume is set on the source itself, so it also applies to anything else that source
		// plays later.
		audio.volume = LocalPlayer.Instance().SoundFxVolume;
		audio.PlayOneShot(clip);
	}
	
	//make the transf look at the target but on the xz plane
	public static void LookAtTarget(Transform transf, Transform target)
	{
		UnityEngine.Vector3 targetPos = target.position;
		targetPos.y = transf.position.y;		//look horizontally
		transf.LookAt(targetPos);
	}

	public static object GetDeviceDescription ()
	{
		return SystemInfo.deviceModel + ", " + SystemInfo.graphicsDeviceName;
	}


	/// <summary>
	/// tf itself is tested first, so a transform counts as its own parent here.
	/// </summary>
	public static bool IsParentTransform (Transform tf, Transform parent)
	{
		while(tf != null)
		{
			if(tf == parent) return true;
			tf = tf.parent;
		}
		return false;
	}
	
	public static uint RotateLeft(uint value, int count) {
	    // C# masks a uint shift count to 5 bits, so a count of 0 turns ">> 32" into ">> 0" and
	    // returns the value unchanged. RotateLeft(0x80000001, 1) gives 0x00000003.
	    return (value << count) | (value >> (32 - count));
	}

	public static uint RotateRight(uint value, int count) {
	    return (value >> count) | (value << (32 - count));
	}

	public static int GetArrayLength(object[] ar)
	{
		// Counts entries up to the first null, treating the array as null-terminated; with no null
		// it returns ar.Length.
		int count = 0;
		for(; count < ar.Length; ++count)
		{
			if(ar[count] == null) return count;
		}
		return count;
	}

	public static float cDistanceSq(float x0,float y0, float x1,float y1)
	{
		float dx = Mathf.Abs(x0 - x1);
		float dy = Mathf.Abs(y0 - y1);
		// The squared distance avoids a square root and still orders distances correctly for
		// comparisons.
		return dx * dx + dy * dy;
	}
	
	public static float ToFloat(object x)
	{
		return (float)Convert.ToDouble(x);
	}
	
	public static Bounds CalculateBounds(GameObject go)
    {
       BoxCollider[] colliders = go.GetComponentsInChildren<BoxCollider>();
       // Starts from the first box collider's bounds and grows to enclose every box collider on
       // the object and its children. With none, it gives a zero-size box at the object's
       // position.
       Bounds bounds = colliders.Length > 0 ? colliders[0].bounds : new Bounds(go.transform.position, Vector3.zero);
       foreach (Collider c in colliders)
       {
           bounds.Encapsulate(c.bounds);
       }
       return bounds;
    }
}
