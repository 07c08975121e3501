namespace Libs.Services.Highscore
{
    #region Using Directives

    using System.Collections.Generic;

    using Libs.Services.Framework;

    #endregion

    /// <summary>
    /// Rangkaian pemrosesan asynchronous untuk haiscore pemain melalui HighscoreBService.
    /// Objek ini dapat diakses melalui static method.
    /// </summary>
    /// <remarks>
    /// Untuk menghapus data score, landasi interface InvalidPlayerBinding lalu tambahkan di
    /// daftar parameter penamaan player.
    /// </remarks>
    public class Highscore
    {
        /// <summary>
        /// Get highscore data from the database service.
        /// </summary>
        /// <param name="tableId">Table Identifier to get.  See remark on Add().</param>
        /// <param name="strPlayerName">Player name</param>
        /// <returns>Asynchronous status object.</returns>
        public static IAsyncStatusGet BeginGet(int tableId, string strPlayerName)
		{
            // The command object is queued and also returned as its own status, so the caller
            // polls the same instance the queue processes.
            HighscoreCmdGet cmd = new HighscoreCmdGet(tableId, strPlayerName);
            HighscoreQueue.Push(cmd);
            return cmd;
		}

        /// <summary>
        /// Save data to the highscore service.
        /// </summary>
        /// <param name="tableId">Table Identifier to get.  See remark on Add().</param>
        /// <param name="strPlayerName">Player name</param>
        /// <param name="score">Highscore value. Utk mendapatkan klasemen, penilaian terbesar akan ditaruh pada posisi depan dlm klasemen.</param>
        public static IAsyncStatusAdd BeginAdd(int tableId, string strPlayerName, int score)
		{
            // Same queue-and-return pattern as BeginGet. This overload passes no timestamp to the
            // command.
            HighscoreCmdAdd cmd = new HighscoreCmdAdd(tableId, strPlayerName, score);
            HighscoreQueue.Push(cmd);
            return cmd;
		}

        /// <summary>
        /// Save data to the highscore service.
        /// </summary>
        /// <param name="tableId">Table Identifier to get.  See remark on Add().</param>
        /// <param name="strPlayerName">Player name</param>
        /// <param name="score">Highscore value. Utk mendapatkan klasemen, penilaian terbesar akan ditaruh pada posisi depan dlm klasemen.</param>
        /// <param name="timestamp">Time-stamp file dan sekaligus pebandingan. Sesama score, semakin besar semakin diutamakan.</param>
        public static IAsyncStatusAdd BeginAdd(int tableId, string strPlayerName, int score, long timestamp)
        {
            // The timestamp breaks ties between equal scores. The larger timestamp ranks first.
            HighscoreCmdAdd cmd = new HighscoreCmdAdd(tableId, strPlayerName, score, timestamp);
            HighscoreQueue.Push(cmd);
            return cmd;
        }

        /// <summary>
        /// Save the highscore cache to the local file.
        /// </summary>
        /// <returns></returns>
        public static IAsyncStatus BeginSave()
		{
            // Saving goes through the same queue as the other commands, so it runs in order after
            // anything pushed before it.
            HighscoreCmdSave cmd = new HighscoreCmdSave();
            HighscoreQueue.Push(cmd);
            return cmd;
		}


        #region IAsyncStatus GetTable Commands

        /// <summary>
        /// Get all the highscore in a given table.
        /// </summary>
        /// <param name="tableId">Table Identifier to get.  See remark on Add().</param>
        /// <returns>Table of highscore.</returns>
        public static IAsyncStatusGetTable BeginGetTable(int tableId)
        {
            // Returns the command itself as the status object for the whole table.
            HighscoreCmdGetTable cmd = new HighscoreCmdGetTable(tableId);
            HighscoreQueue.Push(cmd);
            return cmd;
        }
        #endregion

        /// <summary>
        /// Cancel application of a command asynchronous command object.
        /// </summary>
        public static void Cancel(IAsyncStatus cmd)
        {
            // A status object that is not a HighscoreCmd reaches Remove as null.
            HighscoreQueue.Remove(cmd as HighscoreCmd);
        }

        /// <summary>
        /// Is there pending transfers to be done.
        /// </summary>
        public static bool IsDirty
        {
            // Forwards the queue's own flag. This class keeps no state of its own.
            get { return HighscoreQueue.IsDirty; }
        }
    }
}
