using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Libs.Util.DebugEx;

// ============================================================================
namespace Libs.Util.SerialNumber {
    /// <summary>
    /// Builds a 29-character code from the gamertag, the profile region and a key. A value of 0
    /// means no serial.
    /// </summary>
    public class SerialNumber {
        long m_serialNumber;
        SignedInGamer m_signedInGamer;
        PlayerIndex   m_gamerIndex;
        string m_encryptionKey;
        /// <summary>
        /// Five groups of five characters plus four dashes. The buffer is reused by every
        /// GetSerialNumber call.
        /// </summary>
        char[] m_serialChars = new char[29];
        /// <summary>
        /// Exactly 256 entries, so any byte index is in range.
        /// </summary>
        char[] m_charArray = new char[] {
            'M', 'D', 'T', 'G', 'V', '5', 'E', 'I', 'D', 'Z', '4', '5', 'J', 'F', 'Y', 'V',
            'J', 'R', '8', '4', 'K', 'J', 'R', '8', '7', 'H', 'J', 'N', 'P', '9', '8', 'W',
            '4', '8', '7', 'R', '2', 'D', 'W', 'Z', 'Q', 'P', 'P', 'L', 'I', 'L', 'M', 'K',
            'I', 'U', 'H', 'J', '3', 'Y', 'Q', 'H', 'Z', 'P', 'Z', '3', 'L', '9', '3', 'L',
            'I', 'J', 'S', 'D', '1', '3', '4', '8', '9', 'W', 'N', 'D', 'S', 'A', 'V', '6',
            '7', 'I', 'A', 'F', 'E', '8', '6', '7', 'T', 'R', 'Q', 'V', 'L', '8', '7', 'L',
            'S', 'L', 'I', 'R', 'Y', 'B', 'I', 'L', '7', 'T', 'V', '8', '4', '7', '5', '4',
            'Y', 'U', 'B', 'H', 'E', 'R', 'G', 'I', '6', '7', 'B', 'T', '5', '4', 'G', 'T',
            'R', 'H', 'J', 'I', '7', 'F', 'T', 'F', 'Y', 'G', 'U', 'L', 'I', 'Y', 'T', 'F',
            'J', 'V', 'Y', 'T', 'R', 'F', 'C', 'C', 'R', 'D', 'D', '3', 'S', 'E', '2', '1',
            '3', '4', '4', 'G', '8', '9', 'U', 'K', 'N', 'U', 'T', 'B', 'J', 'T', 'H', 'V',
            'C', 'E', 'R', 'X', 'E', 'R', 'Z', 'W', '2', 'E', 'W', 'Q', 'E', 'R', 'S', 'R',
            '3', '2', 'D', 'T', 'R', 'C', 'Y', 'V', 'R', 'B', 'K', 'U', 'N', 'J', 'I', '7',
            'T', 'T', 'V', 'S', 'D', 'F', '8', 'L', '7', 'Y', '4', 'U', 'I', 'H', 'T', 'S',
            'J', 'F', 'M', 'B', 'N', 'F', 'S', 'K', 'D', 'U', 'F', 'S', 'D', 'Y', 'K', 'J',
            'B', '4', 'E', 'T', '3', 'W', '3', 'S', 'W', 'E', 'M', 'D', 'T', 'G', 'F', 'V' };

//-------------------------------------------------
        public SerialNumber( string encryptionKey )
        {
            // UpdateSerial is not called here, so the serial stays empty until GamerIndex is set.
            m_gamerIndex = PlayerIndex.One; // default: Index of Gamer1
            m_serialNumber = 0; // init to 0 without serial number
            m_encryptionKey = encryptionKey;
        }

//-------------------------------------------------
        public SerialNumber( PlayerIndex gamerIndex, string encryptionKey )
        {
            m_gamerIndex = gamerIndex;
            m_encryptionKey = encryptionKey;
            // Reads the signed-in gamer right away. With no gamer or profile the serial stays 0.
            UpdateSerial();
        }

//-------------------------------------------------
// (set-accessor) and (get-accessor)
// The update a serial number of the gamer was added
// changed gamerIndex -> set proper value and update serial number!
        public PlayerIndex GamerIndex {
            get { return m_gamerIndex; }

            set { m_gamerIndex = value;
                    UpdateSerial();
                }
        }

//-------------------------------------------------
// Returns an alphanumerated version of the unique serial number.
// Style: ABCGF-46534-GHEH5-45454-RTDHG
    public string GetSerialNumber()
    {
        // 0 is only left when there is no signed-in Live gamer or no readable profile.
        if (m_serialNumber == 0) {
        // indicate invalid serial number via empty string!
            return string.Empty;
        }

        for (int i = 0; i < 5; i++)
        {
            for(int j = 0; j < 5; j++)
            {
                // Character positions 0..28 skip every sixth slot (5, 11, 17, 23), which is filled
                // by the dash.
                int index = i * 6 + j;
                // Shifts 2 bits per position, at most 56 bits. The byte cast wraps the sum into
                // 0..255.
                byte val = (byte)((m_serialNumber >> (index * 2)) + index);
                m_serialChars[index] = m_charArray[val];
            }

            // No trailing dash after the last group.
            if (i != 4)
                m_serialChars[(i + 1) * 6 - 1] = '-';
        }

        // The new string copies the buffer, so later calls don't change returned values.
        string serialNumber = new string(m_serialChars);

        return serialNumber;
    }

//-------------------------------------------------
// Getting signed-in gamers from GamerServices Gamer class safely without risk of exceptions.
// Use as new SignedInGamer objects provider.
        void UpdateSignedInGamers(PlayerIndex gamerIndex)
        {
            // Any failure to read the gamer is logged and treated as no gamer. The parameter is
            // ignored; m_gamerIndex is used.
            try {
                    m_signedInGamer = Gamer.SignedInGamers[m_gamerIndex];
            } catch (Exception e) {
                    m_signedInGamer = null;
                    ExceptionLog.Add( LogEntryType.Info2, e, "No profile signed in" );
            }
        }

//-------------------------------------------------
// Used to create or update a unique serial number for a provided Gamer.
// http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.gamerservices.gamer.aspx
// http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.gamerservices.signedingamer.aspx
// http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.gamerservices.gamerprofile.aspx
// Games should read the gamer's profile data at the start of a new game session.
// (see http://msdn.microsoft.com/en-us/library/microsoft.xna.framework.gamerservices.gamer.getprofile.aspx).
void UpdateSerial()
{
    // Reset first, so every early exit below leaves an empty serial.
    m_serialNumber = 0;
    UpdateSignedInGamers(m_gamerIndex); // init safely with new SignedInGamer object

    // Is SignedInGamer valid?
    if (m_signedInGamer != null && m_signedInGamer.IsSignedInToLive) {
        GamerProfile profile = null;
        try {
            // A failed profile read is logged and leaves the serial at 0.
            profile = m_signedInGamer.GetProfile();
        } catch(Exception e) {
            ExceptionLog.Add( LogEntryType.Warning, e );
        }

        // Is profile valid?
        if (profile != null) {
            string region = profile.Region.EnglishName;
            bool isMetric = profile.Region.IsMetric;
            string gamertag = m_signedInGamer.Gamertag;
            // Starting at 1 keeps the products below from staying 0.
            m_serialNumber = 1; // init serial with 1 to avoid problems with multiplications!
            int index;

            // serialize the user
            for (int i = 0; i < gamertag.Length; i++)
            {
                // The region name wraps around when it is shorter than the gamertag.
                index = i % region.Length;

            // overflow set?
                if ((m_serialNumber >> 60) <= 0)
                {
                // no, ok
                    m_serialNumber = m_serialNumber * (int)gamertag[i] * (int)region[index];
                }
                else
                {
                // yes, overflow!! => replace multiplication by xor
                    m_serialNumber = m_serialNumber ^ (m_serialNumber << 1);
                    // Taken once bits at 60 or above are set, or the value is negative, since the
                    // shift keeps the sign. Shift-xor-add then grows the value slowly instead of
                    // multiplying.
                    m_serialNumber = m_serialNumber + (int)region[index] + (int)gamertag[i % gamertag.Length];
                }
            }

            for (int i = 0; i < region.Length; i++)
            {
                index = i % gamertag.Length;

                // overflow set?
                if ((m_serialNumber >> 60) <= 0)
                {
                // no, ok
                    m_serialNumber = m_serialNumber * (int)region[i] * (int)gamertag[index];
                }
                else
                {
                // yes, overflow!! => replace multiplication by xor
                    m_serialNumber = m_serialNumber ^ (m_serialNumber << 1);
                    // The metric bonus below is only added on this branch.
                    m_serialNumber = m_serialNumber + (int)region[i] + (int)gamertag[index];

                // use the users unit
                    if (isMetric) {
                        m_serialNumber = m_serialNumber + ((int)region[i] << 8);
                    }
                }
            }

            // put some encryption in here
            for (int i = 0; i < m_encryptionKey.Length; i++)
            {
                // The key is mixed last, so changing it changes every serial.
                index = i % gamertag.Length;

                // overflow set?
                if ((m_serialNumber >> 60) <= 0)
                {
                // no, ok
                    m_serialNumber = m_serialNumber * (int)m_encryptionKey[i] * (int)gamertag[index];
                }
                else
                {
                // yes, overflow!! => replace multiplication by xor
                    m_serialNumber = m_serialNumber ^ (m_serialNumber << 1);
                    m_serialNumber = m_serialNumber + (int)m_encryptionKey[i] + (int)gamertag[index];

                // use the users unit
                    if (isMetric) {
                        m_serialNumber = m_serialNumber + ((int)m_encryptionKey[i] << 8);
                    }
                }
            }
        } // test profile valid
    } // end if player is signed in
} // end of function
    }
}
