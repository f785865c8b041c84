/*
 * Keeps ints, bools, floats, strings and string arrays in one static Hashtable and writes it to
 * gameinfo.dat in the persistent data path with BinaryFormatter. Setters overwrite any earlier
 * value under the same key. Getters return 0, false or null for an absent key. Load replaces the
 * whole table only when the file exists, and its binder limits what deserialization may create to
 * the listed types. ResetAll deletes the file but leaves the in-memory table as it is.
 */
using System;
using UnityEngine;
using System.Collections;
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

class Saves {

	private static Hashtable table = new Hashtable();

	public static bool Contains(string name) {
		return table.Contains(name);
	}

	// set
	public static void SetInt(string name, int value) {
		table[name] = value;
	}

	// get
	public static int GetInt(string name) {
		if (!table.Contains(name)) {		
			return 0;
		}

		// The unboxing cast throws if the key holds another type, for example a value stored with
		// SetBool.
		return (int)table[name];
	}

	// set
	public static void SetBool(string name, bool value) {
		table[name] = value;
	}
	
	// get
	public static bool GetBool(string name) {
		if (!table.Contains(name)) {		
			return false;
		}
		
		return (bool)table[name];
	}

	// set
	public static void SetStrings(string name, string[] values) {
		table[name] = values;
	}
	
	// get
	public static string[] GetStrings(string name) {
		if (!table.Contains(name)) {		
			return null;
		}
		
		// as yields null instead of throwing when the key holds a different type.
		return table[name] as string[];
	}

	// set
	public static void SetString(string name, string value) {
		table[name] = value;
	}
	
	// get
	public static string GetString(string name) {
		if (!table.Contains(name)) {		
			return null;
		}
		
		return table[name] as string;
	}

	// set
	public void SetFloat(string name, float value) {
		table[name] = value;
	}
	
	// get
	public static float GetFloat(string name) {
		if (!table.Contains(name)) {		
			return 0;
		}
		
		return (float)table[name];
	}

	// save
	public static void Save() {
		// File.Create truncates any existing save, so each call writes the current table in full.
		FileStream fs = File.Create(Application.persistentDataPath + "/gameinfo.dat");

		BinaryFormatter bf = new BinaryFormatter();
		bf.Serialize(fs, table);
		fs.Close();
	}

	public static void ResetAll() {
		File.Delete (Application.persistentDataPath + "/gameinfo.dat");
	}

	// load
	public static void Load() {
		if (File.Exists(Application.persistentDataPath + "/gameinfo.dat")) {
			using (FileStream fs = File.Open(Application.persistentDataPath + "/gameinfo.dat", FileMode.Open)) {
				BinaryFormatter bf = new BinaryFormatter();
				bf.Binder = new SavesBinder();
				table = bf.Deserialize(fs) as Hashtable;
			}
		}
	}

	// only the value types stored by this class may be read back
	sealed class SavesBinder : SerializationBinder {
		static readonly Type[] allowed = { typeof(Hashtable), typeof(object[]), typeof(string), typeof(string[]), typeof(int), typeof(bool), typeof(float) };

		public override Type BindToType(string assemblyName, string typeName) {
			foreach (Type t in allowed) {
				// Matches on full type name only; the assembly name is ignored.
				if (t.FullName == typeName) return t;
			}
			// Throwing aborts Deserialize before the assignment in Load, so the table keeps its
			// previous contents.
			throw new SerializationException("Unexpected type in save data: " + typeName);
		}
	}

}
