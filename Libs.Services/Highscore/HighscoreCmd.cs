/*
 * Highscore commands run against a LargeDBTableMgr. The base Execute only records the run, so
 * overrides call it first.
 */
using Libs.Services.Framework;
using Libs.Services.Storage.DB;
using Libs.Services.Storage.Highscore.DB;

namespace Libs.Services.Highscore
{
	abstract class HighscoreCmd : CmdBase
	{
		public HighscoreCmd(object tag)
			: base(tag)
		{
		}

		public virtual void Execute(LargeDBTableMgr tableMgr)
		{
			ExecuteNow();
		}
	}
}
