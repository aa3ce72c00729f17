/*
 * Holds one song's settings. The three constructors build it in different ways: the first sets
 * fixed defaults, the second parses a row of text fields by position, and the third copies every
 * field from another Song. In the parsing constructor, fields 0 to 12 are required. Later columns
 * come in groups, and each group falls back to zeros or false when it cannot be read.
 */
using UnityEngine;




public class Song {

    public int Level;

    public string Path;

    public string Name;

    public int Price;

    public Currency PriceType;

    public float Velocity;



    public int BoxPercent1;

    public int BoxPercent2;

    public int BoxPercent3;

    public int MaxBox;

    public string Difficulty;

    public float Volume;

    public int Theme;



    public int Version;



    public int StarBonus1;

    public int StarBonus2;

    public int StarBonus3;



    public int MinChallenge;

    public int MaxChallenge;

    public int ChallengeStep;



    public bool TryPlay;



    public int NotePercent;



    public string ContentPath;

    public string ContentDate;



    /// <summary>
    /// Builds a song with neutral defaults: speed 1, three box percents of 50, a maximum of 3
    /// boxes, "EASY", and volume 100. ContentDate is not assigned here, so it stays null.
    /// </summary>
    public Song () {

        this.Level = 0;

        this.Name = string.Empty;

        this.Path = string.Empty;

        this.PriceType = Currency.NONE;

        this.Price = 0;

        this.Velocity = 1f;



        this.BoxPercent1 = 50;

        this.BoxPercent2 = 50;

        this.BoxPercent3 = 50;

        this.MaxBox = 3;

        this.Difficulty = "EASY";

        this.Volume = 100;

        this.Theme = 0;

        this.Version = 0;



        this.StarBonus1 = 0;

        this.StarBonus2 = 0;

        this.StarBonus3 = 0;



        this.MinChallenge = 0;

        this.MaxChallenge = 0;

        this.ChallengeStep = 0;



        this.TryPlay = false;



        this.NotePercent = 0;



        this.ContentPath = string.Empty;



    }



    /// <summary>
    /// Reads fields by fixed position. A row shorter than 13 fields, or a non-numeric value in an
    /// int column among 0 to 12, throws out of the constructor, so no Song is created for that row.
    /// </summary>
    public Song (string[] strs) {

        this.Level = int.Parse(strs[0]);

        this.Path = strs[1];

        this.Name = strs[2];

        this.Price = int.Parse(strs[3]);

        // Enum.Parse throws unless strs[4] names a Currency member, so the text must spell a
        // member exactly.
        this.PriceType = (Currency)System.Enum.Parse(typeof(Currency), strs[4]);

        this.Velocity = 1f;



        this.BoxPercent1 = int.Parse(strs[5]);

        this.BoxPercent2 = int.Parse(strs[6]);

        this.BoxPercent3 = int.Parse(strs[7]);

        this.MaxBox = int.Parse(strs[8]);

        // Upper-casing makes "easy" and "Easy" both match the "EASY" form the default constructor
        // uses.
        this.Difficulty = strs[9].ToUpper();

        // The invariant culture always reads "0.5" as one half, whatever decimal separator the
        // device's locale uses.
        this.Volume = float.Parse(strs[10], System.Globalization.CultureInfo.InvariantCulture);

        this.Theme = int.Parse(strs[11]);



        this.Version = int.Parse(strs[12]);



        // Each optional group is all-or-nothing. For example, with a 15-field row, StarBonus1 and
        // StarBonus2 are parsed, then strs[15] throws, and the catch resets all three to 0.
        try {

            this.StarBonus1 = int.Parse(strs[13]);

            this.StarBonus2 = int.Parse(strs[14]);

            this.StarBonus3 = int.Parse(strs[15]);

        }

        catch (System.Exception) {

            this.StarBonus1 = 0;

            this.StarBonus2 = 0;

            this.StarBonus3 = 0;

        }



        try {

            this.MinChallenge = int.Parse(strs[16]);

            this.MaxChallenge = int.Parse(strs[17]);

            this.ChallengeStep = int.Parse(strs[18]);

            this.TryPlay = int.Parse(strs[19]) == 1;

        }

        catch (System.Exception) {

            this.MinChallenge = 0;

            this.MaxChallenge = 0;

            this.ChallengeStep = 0;

            this.TryPlay = false;

        }





        try {

            this.NotePercent = int.Parse(strs[20]);



            // Non-release builds force 100, but only when strs[20] parsed. A missing column still
            // leaves 0.
            if (!GSetting.IsRelease) {

                NotePercent = 100;

            }

        }

        catch (System.Exception) {

            this.NotePercent = 0;

        }



        this.ContentPath = string.Empty;

    }



    /// <summary>
    /// Copies field by field, including ContentPath and ContentDate, which the other constructors
    /// never take from input. Strings are shared references, which is harmless because strings are
    /// immutable.
    /// </summary>
    public Song (Song song) {

        this.Level = song.Level;

        this.Path = song.Path;

        this.Name = song.Name;

        this.Price = song.Price;

        this.PriceType = song.PriceType;

        this.Velocity = song.Velocity;



        this.BoxPercent1 = song.BoxPercent1;

        this.BoxPercent2 = song.BoxPercent2;

        this.BoxPercent3 = song.BoxPercent3;

        this.MaxBox = song.MaxBox;

        this.Difficulty = song.Difficulty;

        this.Volume = song.Volume;

        this.Theme = song.Theme;

        this.Version = song.Version;



        this.StarBonus1 = song.StarBonus1;

        this.StarBonus2 = song.StarBonus2;

        this.StarBonus3 = song.StarBonus3;



        this.MinChallenge = song.MinChallenge;

        this.MaxChallenge = song.MaxChallenge;

        this.ChallengeStep = song.ChallengeStep;



        this.TryPlay = song.TryPlay;



        this.NotePercent = song.NotePercent;



        this.ContentPath = song.ContentPath;

        this.ContentDate = song.ContentDate;

    }

}
