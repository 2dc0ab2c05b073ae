/*
 * Keeps each save slot in two binary files under persistentDataPath: "<slot>l.dat" holds completed
 * puzzle names and "<slot>p.dat" holds position values. One instance survives scene loads.
 * LoadGame picks the slot and reads both files, the Save methods write the current slot's files,
 * and MenuText reads any slot to build its menu label. Every read goes through SaveDataBinder,
 * which limits the types a file may name.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;

public class SaveData : MonoBehaviour {

	/// <summary>
	/// Set by the first instance to run Awake; later copies destroy themselves.
	/// </summary>
	public static SaveData saveData;

	/// <summary>
	/// Slot whose files the Load and Save methods use; it stays 1 until LoadGame sets it.
	/// </summary>
	int gameNumber = 1;

	[HideInInspector]
	public List<string> completedPuzzles = new List<string>();

	[HideInInspector]
	public Dictionary<string, float> positions = new Dictionary<string, float>();

	void Awake () {
		if (saveData == null){
			DontDestroyOnLoad(gameObject);
			saveData = this;
		} else if (saveData != this){
			Destroy(gameObject);
		}
	}

	public void LoadGame(int gameNum){
		gameNumber = gameNum;
		LoadPuzzles();
		LoadPositions();
	}

	public void DeleteGame(int gameNum){
		// Missing files are skipped, so deleting an empty slot does nothing.
		if (File.Exists(Application.persistentDataPath + "/" + gameNum + "l.dat")){
			File.Delete(Application.persistentDataPath + "/" + gameNum + "l.dat");
		}
		if (File.Exists(Application.persistentDataPath + "/" + gameNum + "p.dat")){
			File.Delete(Application.persistentDataPath + "/" + gameNum + "p.dat");
		}
	}

	/// <summary>
	/// Reads the slot's puzzle file into completedPuzzles, replacing the loaded slot's list, and
	/// builds a label from it. For example, 12 puzzles gives "12 / 47". No puzzles but a positions
	/// file gives "0 / 47", and neither file gives the localized new-game text.
	/// </summary>
	public string MenuText(int gameNum){
		completedPuzzles.Clear();
		if (File.Exists(Application.persistentDataPath + "/" + gameNum + "l.dat")){
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new SaveDataBinder();
			using FileStream file = File.Open(Application.persistentDataPath + "/" + gameNum + "l.dat", FileMode.Open);
			PuzzleData data = (PuzzleData)bf.Deserialize(file);
			file.Close();
			completedPuzzles = data.completedPuzzles;
		}

		if(completedPuzzles.Count > 0){
			if (completedPuzzles.Count > 48){
				return "48 / 47 +" + (completedPuzzles.Count - 48);
			} else {
				return completedPuzzles.Count + " / 47";
			}
		} else {
			if(File.Exists(Application.persistentDataPath + "/" + gameNum + "p.dat")){
				return "0 / 47";
			} else {
				return TextManager.GetText("NEW GAME");
			}
		}
	}

	void LoadPuzzles(){
		completedPuzzles.Clear();
		if (File.Exists(Application.persistentDataPath + "/" + gameNumber + "l.dat")){
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new SaveDataBinder();
			using FileStream file = File.Open(Application.persistentDataPath + "/" + gameNumber + "l.dat", FileMode.Open);
			PuzzleData data = (PuzzleData)bf.Deserialize(file);
			file.Close();
			completedPuzzles = data.completedPuzzles;
		}
	}

	void LoadPositions(){
		positions.Clear();
		if (File.Exists(Application.persistentDataPath + "/" + gameNumber + "p.dat")){
			BinaryFormatter bf = new BinaryFormatter();
			bf.Binder = new SaveDataBinder();
			using FileStream file = File.Open(Application.persistentDataPath + "/" + gameNumber + "p.dat", FileMode.Open);
			PositionData data = (PositionData)bf.Deserialize(file);
			file.Close();
			positions = data.positions;
		}
	}
	
	public void SavePuzzles(string puzzleName){
		// A name already in the list causes no write.
		if(!completedPuzzles.Contains(puzzleName)){
			BinaryFormatter bf = new BinaryFormatter();
			FileStream file;
			if(File.Exists(Application.persistentDataPath + "/" + gameNumber + "l.dat")){
				file = File.Open(Application.persistentDataPath + "/" + gameNumber + "l.dat", FileMode.Open);
			} else {
				file = File.Create(Application.persistentDataPath + "/" + gameNumber + "l.dat");
			}
			
			PuzzleData data = new PuzzleData();
			// The whole list is written each time, so the file holds every completed name for the
			// slot.
			completedPuzzles.Add(puzzleName);
			data.completedPuzzles = completedPuzzles;
			using(file){
				bf.Serialize(file, data);
			}
		}
	}

	public void AddPosition(string objectName, Vector3 objectPos){
        // The three keys are always added together, so checking the x key covers y and z. Example:
        // "crate" at (1, 2, 0) stores cratex 1, cratey 2 and cratez 0, which stay in memory until
        // SavePositions.
        if (positions.ContainsKey(objectName + "x")){
            positions[objectName + "x"] = objectPos.x;
            positions[objectName + "y"] = objectPos.y;
            positions[objectName + "z"] = objectPos.z;
        } else {
            positions.Add(objectName + "x", objectPos.x);
            positions.Add(objectName + "y", objectPos.y);
            positions.Add(objectName + "z", objectPos.z);
		}
    }
	
	public void SavePositions(){
		BinaryFormatter bf = new BinaryFormatter();
		FileStream file;
		if(File.Exists(Application.persistentDataPath + "/" + gameNumber + "p.dat")){
			file = File.Open(Application.persistentDataPath + "/" + gameNumber + "p.dat", FileMode.Open);
		} else {
			file = File.Create(Application.persistentDataPath + "/" + gameNumber + "p.dat");
		}

		PositionData data = new PositionData();
		// The whole dictionary is written on each call.
		data.positions = positions;
		using(file){
			bf.Serialize(file, data);
		}
	}
}

/// <summary>
/// BinaryFormatter writes these wrappers' field names and types into the file, so changing them
/// stops existing saves from reading.
/// </summary>
[System.Serializable]
class PuzzleData{
	public List<string> completedPuzzles = new List<string>();
}

[System.Serializable]
class PositionData{
	public Dictionary<string, float> positions = new Dictionary<string, float>();
}

/// <summary>
/// Deserialization only resolves the save classes, generic collections of string and float, string
/// and float. Any other type name throws, which rejects unexpected types in save files.
/// </summary>
sealed class SaveDataBinder : SerializationBinder{
	public override System.Type BindToType(string assemblyName, string typeName){
		// The save classes are in no namespace, so their full names are the bare class names.
		if(typeName == typeof(PuzzleData).FullName || typeName == typeof(PositionData).FullName
			|| typeName.StartsWith("System.Collections.Generic.", System.StringComparison.Ordinal)
			|| typeName == "System.String" || typeName == "System.Single"){
			System.Type type = System.Type.GetType(typeName + ", " + assemblyName);
			// A collection's type arguments are types too: each must be string or float.
			if(!typeName.StartsWith("System.Collections.Generic.", System.StringComparison.Ordinal)
				|| (type != null && type.IsGenericType && System.Array.TrueForAll(type.GetGenericArguments(), t => t == typeof(string) || t == typeof(float)))){
				return type;
			}
		}
		throw new SerializationException("Unexpected type in save data: " + typeName);
	}
}
