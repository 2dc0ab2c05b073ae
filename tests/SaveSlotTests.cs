/*
 * Checks SaveData's slot files in the folder that Harness.Fresh returns. Slot n is written as
 * "nl.dat" and "np.dat": SavePuzzles records solved level names, and SavePositions records the
 * positions added with AddPosition. Each SaveData sits on a new GameObject, and after Engine.Reset
 * a fresh one is made, so read-back values can only come from the files. The files are
 * BinaryFormatter streams, which lets the last test plant other serialized types.
 */
using System.IO;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using UnityEngine;
using Xunit;

public class SaveSlotTests
{
    static SaveData NewSaveData()
    {
        return new GameObject("SaveData").AddComponent<SaveData>();
    }

    [Fact]
    public void SlotIsReadBackOnANewStart()
    {
        Harness.Fresh();
        SaveData save = NewSaveData();
        save.LoadGame(2);
        save.SavePuzzles("Level 87");
        save.SavePuzzles("Level 86");
        save.AddPosition("PlayerPosition", new Vector3(18, -9, 0));
        save.SavePositions();

        Engine.Reset();
        save = NewSaveData();
        save.LoadGame(2);
        Assert.Equal(new[] { "Level 87", "Level 86" }, save.completedPuzzles);
        // Each position is stored per axis under its key plus "x" or "y", so (18,-9) becomes
        // PlayerPositionx 18 and PlayerPositiony -9.
        Assert.Equal(18f, save.positions["PlayerPositionx"]);
        Assert.Equal(-9f, save.positions["PlayerPositiony"]);
        // Slot 1 was never saved, so it loads empty.
        save.LoadGame(1);
        Assert.Empty(save.completedPuzzles);
        Assert.Empty(save.positions);
    }

    [Fact]
    public void MenuTextShowsEachKindOfSlot()
    {
        Harness.Fresh();
        SaveData save = NewSaveData();
        Assert.Equal("NEW GAME", save.MenuText(1));
        // An empty slot shows the new-game text in whichever language is loaded.
        TextManager.LoadLanguage("French");
        Assert.Equal("NOUVELLE PARTIE", save.MenuText(1));

        save.LoadGame(1);
        save.AddPosition("PlayerPosition", new Vector3(1, 2, 0));
        save.SavePositions();
        // A saved slot with no solved puzzle counts 0 out of 47.
        Assert.Equal("0 / 47", save.MenuText(1));

        save.LoadGame(2);
        for (int i = 0; i < 5; i++) save.SavePuzzles("Level " + i);
        Assert.Equal("5 / 47", save.MenuText(2));

        save.LoadGame(3);
        for (int i = 0; i < 51; i++) save.SavePuzzles("Level " + i);
        Assert.Equal("48 / 47 +3", save.MenuText(3));
    }

    [Fact]
    public void DeleteGameRemovesBothFiles()
    {
        string dir = Harness.Fresh();
        SaveData save = NewSaveData();
        save.LoadGame(3);
        save.SavePuzzles("Level 87");
        save.AddPosition("PlayerPosition", Vector3.zero);
        save.SavePositions();
        Assert.True(File.Exists(Path.Combine(dir, "3l.dat")) && File.Exists(Path.Combine(dir, "3p.dat")));

        // Deleting removes both files, and the slot reads as new again.
        save.DeleteGame(3);
        Assert.False(File.Exists(Path.Combine(dir, "3l.dat")));
        Assert.False(File.Exists(Path.Combine(dir, "3p.dat")));
        Assert.Equal("NEW GAME", save.MenuText(3));
    }

    [Fact]
    public void SaveFileNamingAnotherTypeIsRefused()
    {
        string dir = Harness.Fresh();
        using (FileStream file = File.Create(Path.Combine(dir, "1l.dat")))
        {
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(file, new System.Version(1, 2));
#pragma warning restore SYSLIB0011
        }
        using (FileStream file = File.Create(Path.Combine(dir, "2l.dat")))
        {
#pragma warning disable SYSLIB0011
            new BinaryFormatter().Serialize(file, new System.Collections.Generic.List<int> { 1 });
#pragma warning restore SYSLIB0011
        }
        SaveData save = NewSaveData();
        // A System.Version in 1l.dat and a List<int> in 2l.dat make LoadGame and MenuText throw
        // SerializationException.
        Assert.Throws<SerializationException>(() => save.LoadGame(1));
        Assert.Throws<SerializationException>(() => save.MenuText(2));
    }
}
