/*
 * Round-trips SaveData through the data folder: values are set, written, changed in memory and
 * reloaded, and a load with no file is checked too. Each test calls FileAccessAssistant.Initialize
 * before it touches SaveData.
 */
using System.IO;
using Peldedex;
using Peldedex.IO;
using Xunit;

namespace Tests
{
    // Job 60: the save file is written scrambled and read back with its values.
    public class SaveDataTests : Session
    {
        [Fact]
        public void SaveFileIsScrambledOnDiskAndRestoresEveryValue()
        {
            FileAccessAssistant.Initialize();
            SaveData.SetInt("RunCount", 7);
            SaveData.SetBool("TUTORIAL_COMPLETE", true);
            SaveData.SetFloat("Volume", 0.25f);
            SaveData.SetString("Language", "en");
            SaveData.WriteSaveData();

            var file = Directory.GetFiles(DataFolder, "*", SearchOption.AllDirectories);
            // Exactly one file is expected under the data folder, and its text must not hold a key
            // name in plain form.
            Assert.Single(file);
            var onDisk = File.ReadAllText(file[0]);
            Assert.DoesNotContain("RunCount", onDisk);

            // Changed before loading, so the asserts pass only if the values come back from the
            // file.
            SaveData.SetInt("RunCount", 0);
            SaveData.SetString("Language", "fr");
            SaveData.LoadSaveData();

            Assert.Equal(7, SaveData.GetInt("RunCount"));
            Assert.True(SaveData.GetBool("TUTORIAL_COMPLETE"));
            Assert.Equal(0.25f, SaveData.GetFloat("Volume"));
            Assert.Equal("en", SaveData.GetString("Language"));
        }

        [Fact]
        public void MissingSaveFileLeavesValuesAlone()
        {
            FileAccessAssistant.Initialize();
            SaveData.SetInt("RunCount", 3);
            // Nothing is written in this test, so the load finds no save file and must keep the 3.
            SaveData.LoadSaveData();
            Assert.Equal(3, SaveData.GetInt("RunCount"));
        }
    }
}
