/*
 * Checks getTranslation against the resstrings table of langdata.mdb, which the fixture creates
 * from langdata.sql. The Sqlite helper inserts rows and reads them back.
 */
using System;
using System.IO;
using Xunit;

namespace mcePhone.Tests
{
    public class TranslationTests : WebLibTest
    {
        [Fact]
        public void TranslatesIntoTheChosenLanguageAndAddsUnknownTexts()
        {
            // Rows are listed as Language1, Language2. Lookups match the Language2 text, and
            // Language1 holds the translation.
            Sqlite("INSERT INTO resstrings VALUES ('Hallo $1 und $2', 'Hello $1 and $2'), ('', 'Untranslated')");
            WebLib lib = new WebLib();

            Assert.Equal("Hello $1 and $2", lib.getTranslation("Hello $1 and $2"));
            Assert.Equal("Not yet known", lib.getTranslation("Not yet known"));
            // Without a Language setting, unknown text is returned but not stored, so the count
            // stays 2.
            Assert.Equal("2", Sqlite("SELECT COUNT(*) FROM resstrings"));

            Setting("Language", "1");
            // $1 and $2 are replaced within the translation; getTranslation1 replaces only $1 and
            // leaves $2 in place.
            Assert.Equal("Hallo A und B", lib.getTranslation2("Hello $1 and $2", "A", "B"));
            Assert.Equal("Hallo A und $2", lib.getTranslation1("Hello $1 and $2", "A"));
            // An empty Language1 falls back to the looked-up text.
            Assert.Equal("Untranslated", lib.getTranslation("Untranslated"));
            Assert.Equal("New x", lib.getTranslation1("New $1", "x"));

            Setting("Language", "2");
            Setting("Debug", "1");
            Assert.Equal("Debugged", lib.getTranslation("Debugged"));
            // Texts first seen under language 1 and under language 2 with Debug set are stored
            // with an empty Language1. sqlite3 prints the columns separated by "|".
            Assert.Equal("|New $1\n|Debugged", Sqlite("SELECT Language1, Language2 FROM resstrings WHERE rowid > 2"));
        }

        [Fact]
        public void MissingDatabaseCannotBeOpened()
        {
            File.Delete(Path.Combine(InstallDir, "web", "langdata.mdb"));

            // A missing database throws a plain Exception, and no new file is created in its
            // place.
            Exception ex = Assert.Throws<Exception>(() => new WebLib().getTranslation("Hello"));
            Assert.StartsWith("Unable to open System Database", ex.Message);
            Assert.False(File.Exists(Path.Combine(InstallDir, "web", "langdata.mdb")));
        }
    }
}
