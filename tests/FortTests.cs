/*
 * Tests settings, registry access, translation, the machine, the dialog and the two programs end
 * to end against the real registry, APPDATA folder and temp folder. Program tests load the
 * executable from the test folder and call its entry point, while a WinForms timer fills in every
 * passphrase dialog and closes message boxes in place of a user. Files are made fresh with unique
 * names and one fixed passphrase. Registry tests clear the user key first so that earlier tests
 * leave no trace.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Fort;
using FortLanguage;
using FortMachine;
using FortRegistry;
using FortSettings;
using Microsoft.Win32;
using Xunit;

// The tests share one registry, one APPDATA and one display.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class FortTests
{
    const string Passphrase = "right passphrase", UserKey = @"Software\FortCryptoExtension";
    static readonly byte[] Contents = { 1, 2, 3 };
    static readonly IEncryptionMachine Machine = new FortFactory().CreateEncryptionMachine();

    /// <summary>
    /// Passing false makes deleting a missing key a no-op rather than an error.
    /// </summary>
    static void ResetUserKey() => Registry.CurrentUser.DeleteSubKeyTree(UserKey, false);

    static string PlainFile()
    {
        // A new GUID on each call keeps files from different tests apart.
        string path = Path.GetTempPath() + Guid.NewGuid() + ".txt";
        File.WriteAllBytes(path, Contents);
        return path;
    }

    static string EncryptedFile(out string plain)
    {
        // Returns the .fort path; plain comes back holding the deleted original's path, which is
        // where decryption should write.
        Assert.True(Machine.EncryptFile(plain = PlainFile(), plain + ".fort", Passphrase, out _));
        File.Delete(plain);
        return plain + ".fort";
    }

    /// <summary>
    /// LoadFrom with the same path gives back the assembly already loaded, so a static field
    /// changed through it is the one the invoked program reads.
    /// </summary>
    static Assembly ProgramAssembly(string exe) => Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, exe));

    // Runs a program's own start, answering each dialog; returns how many message boxes it closed.
    static int RunProgram(string exe, params string[] args)
    {
        int messageBoxes = 0;
        var timer = new Timer { Interval = 200 };
        // The tick runs on the message loop of whichever modal window is open, so it can answer
        // dialogs while the entry point is still blocked inside Application.Run.
        timer.Tick += (sender, e) =>
        {
            foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                if (form is PassphraseDialog)
                {
                    // Every box, the confirmation box included, gets the same passphrase, so
                    // verification never refuses.
                    foreach (TextBox box in form.Controls.OfType<TextBox>()) box.Text = Passphrase;
                    ((Button)form.AcceptButton).PerformClick();
                }
                else if (form.GetType().Name == "MessageBoxForm")
                {
                    messageBoxes++;
                    form.Close();
                }
        };
        timer.Start();
        try { ProgramAssembly(exe).EntryPoint.Invoke(null, new object[] { args }); }
        finally { timer.Stop(); }
        return messageBoxes;
    }

    [Fact]
    public void SettingsLoadDefaultsSaveChangesAndKeepDefaultsMissingFromTheFile()
    {
        // Deleting the file first makes Load fall back to its defaults, where
        // AllowUnsecurePassphrases is true.
        string conf = Environment.GetEnvironmentVariable("APPDATA") + @"\Fortcryptoextension\fort.conf";
        File.Delete(conf);
        var settings = SettingsLoader.Load();
        Assert.True(settings.AllowUnsecurePassphrases);
        settings.AllowUnsecurePassphrases = false;
        settings.LastKnownCryptorFilename = "Määritys.txt";
        Assert.True(settings.Save());
        settings = SettingsLoader.Load();
        Assert.False(settings.AllowUnsecurePassphrases);
        Assert.Equal("Määritys.txt", settings.LastKnownCryptorFilename);

        // An empty JSON object still loads with the default, so settings absent from the file keep
        // their defaults.
        File.WriteAllText(conf, "{}");
        Assert.True(SettingsLoader.Load().AllowUnsecurePassphrases);
        File.Delete(conf);
    }

    [Fact]
    public void TranslationPathFollowsTheInstallationAndKeepsTheUsersStoredPath()
    {
        ResetUserKey();
        // With the user key cleared, the install reads as portable, and the translation path is
        // the Lang folder beside the RegistryAccess assembly.
        Assert.True(RegistryAccess.IsPortable);
        Assert.Equal(Path.GetDirectoryName(typeof(RegistryAccess).Assembly.Location) + @"\Lang\", RegistryAccess.GetTranslationPath());
        Assert.Equal("English", RegistryAccess.GetCurrentLanguageName());

        ResetUserKey();
        Registry.LocalMachine.CreateSubKey(UserKey).SetValue("InstallPath", @"C:\Fort");
        Assert.False(RegistryAccess.IsPortable);
        Assert.Equal(@"C:\Fort\", RegistryAccess.GetTranslationPath());
        Registry.LocalMachine.DeleteSubKeyTree(UserKey);
        // The path read while the machine key existed is still returned after that key is gone.
        Assert.Equal(@"C:\Fort\", RegistryAccess.GetTranslationPath());
    }

    [Fact]
    public void LanguageNameIsStoredOnlyOnceTheUserKeyExists()
    {
        ResetUserKey();
        RegistryAccess.SetCurrentLanguageName("Finnish");
        // Asserts that a name set before the user key exists is not kept, and that after a call to
        // GetTranslationPath the next name is kept.
        Assert.Equal("", RegistryAccess.GetCurrentLanguageName());
        RegistryAccess.GetTranslationPath();
        RegistryAccess.SetCurrentLanguageName("Finnish");
        Assert.Equal("Finnish", RegistryAccess.GetCurrentLanguageName());
    }

    [Fact]
    public void LicenceCodeIsInstalledAndRetrieved()
    {
        ResetUserKey();
        Assert.False(RegistryAccess.IsLicenseInstalled);
        RegistryAccess.InstallLicenseCode("code");
        Assert.True(RegistryAccess.IsLicenseInstalled);
        Assert.Equal("code", RegistryAccess.RetrieveLicenseCode());
        ResetUserKey();
    }

    [Fact]
    public void ClipboardMonitorIsAddedToAndRemovedFromLogOn()
    {
        const string run = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        Registry.CurrentUser.CreateSubKey(run).Close();
        RegistryAccess.EnableClipboardMonitor(true, "monitor.exe");
        Assert.Equal("monitor.exe", Registry.CurrentUser.OpenSubKey(run).GetValue("FortClipboardMonitor"));
        RegistryAccess.EnableClipboardMonitor(false, "monitor.exe");
        Assert.Null(Registry.CurrentUser.OpenSubKey(run).GetValue("FortClipboardMonitor"));
    }

    [Fact]
    public void TranslatorReadsTheLanguageFileAndTreatsAMissingOneAsAsked()
    {
        string folder = Path.GetTempPath();
        File.WriteAllText(folder + "Finnish.json", "{\"not found.\": \"ei löydy.\"}");
        var translator = new Translator(folder, false);
        Assert.Equal("ei löydy.", translator.GetTranslation("Finnish", "not found."));
        Assert.Equal("Cancel", translator.GetTranslation("Finnish", "Cancel"));
        // Swedish has no file in the temp folder, so with the file not required the English text
        // comes back.
        Assert.Equal("Cancel", translator.GetTranslation("Swedish", "Cancel"));
        Assert.Throws<FileNotFoundException>(() => new Translator(folder, true).GetTranslation("Swedish", "Cancel"));
    }

    [Fact]
    public void MachineEncryptsAndDecryptsAndWritesNothingUnderAWrongPassphrase()
    {
        string plain = PlainFile(), encrypted = plain + ".fort";
        Assert.False(FortMachineHelpers.IsFileEncrypted(plain));
        Assert.True(Machine.EncryptFile(plain, encrypted, Passphrase, out _));
        Assert.True(FortMachineHelpers.IsFileEncrypted(encrypted));
        File.Delete(plain);

        Assert.False(Machine.DecryptFile(encrypted, plain, "wrong passphrase", out string message));
        Assert.Equal("Wrong passphrase.", message);
        // The wrong passphrase must leave no output file behind.
        Assert.False(File.Exists(plain));
        Assert.True(Machine.DecryptFile(encrypted, plain, Passphrase, out _));
        Assert.Equal(Contents, File.ReadAllBytes(plain));
    }

    [Fact]
    public void LauncherDecryptsTheFileItIsGiven()
    {
        string encrypted = EncryptedFile(out string plain);
        // Expects no message box to be closed while the launcher decrypts.
        Assert.Equal(0, RunProgram("FortLauncher.exe", encrypted));
        Assert.Equal(Contents, File.ReadAllBytes(plain));
        Assert.False(File.Exists(encrypted));
    }

    [Fact]
    public void DialogRefusesAndLeavesTheFileAsItWas()
    {
        var translator = new Translator(RegistryAccess.GetTranslationPath(), false);
        string plain = PlainFile(), encrypted = EncryptedFile(out _);
        void Refuse(string file, bool decrypt, bool verify, bool allowUnsecure, params string[] answers)
        {
            var dialog = new PassphraseDialog(Machine, file, decrypt, verify, translator, allowUnsecure, false);
            dialog.Show();
            // Answers fill the text boxes in Controls order: the passphrase box first, then the
            // confirmation box when it was added.
            for (int i = 0; i < answers.Length; i++) dialog.Controls.OfType<TextBox>().ElementAt(i).Text = answers[i];
            ((Button)dialog.AcceptButton).PerformClick();
            Assert.NotEmpty(dialog.Controls["error"].Text);
            dialog.Close();
        }

        // In order: no passphrase, a mismatched confirmation, a 5-character passphrase with short
        // ones disallowed, and a wrong passphrase for decryption.
        Refuse(plain, false, false, true);
        Refuse(plain, false, true, true, Passphrase, "other passphrase");
        Refuse(plain, false, false, false, "short");
        Refuse(encrypted, true, false, false, "wrong passphrase");
        Assert.Equal(Contents, File.ReadAllBytes(plain));
        Assert.False(File.Exists(plain + ".fort"));
        Assert.True(FortMachineHelpers.IsFileEncrypted(encrypted));
    }

    [Fact]
    public void StandaloneUnregisteredEncryptsUpToTheCap()
    {
        ResetUserKey();
        // Lowers the cap to 1 through reflection, so two files are enough to reach it.
        ProgramAssembly("FortStandalone.exe").GetType("FortStandalone.Constants")
            .GetField("MAX_ENCRYPT_UNREGISTERED", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, 1);
        string first = PlainFile(), second = PlainFile();
        // Expects exactly one message box, closed by the timer, while the second file is left
        // unencrypted.
        Assert.Equal(1, RunProgram("FortStandalone.exe", first, second));
        Assert.True(FortMachineHelpers.IsFileEncrypted(first + ".fort"));
        Assert.False(File.Exists(first) || File.Exists(second + ".fort"));
        Assert.Equal(Contents, File.ReadAllBytes(second));
    }

    [Fact]
    public void StandaloneDecryptsAnEncryptedFile()
    {
        string encrypted = EncryptedFile(out string plain);
        RunProgram("FortStandalone.exe", encrypted);
        Assert.Equal(Contents, File.ReadAllBytes(plain));
        Assert.False(File.Exists(encrypted));
    }
}
