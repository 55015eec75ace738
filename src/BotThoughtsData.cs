/*
 * Supplies the sprites shown as bot thoughts from one editor-configured asset. Mood thoughts come
 * from three arrays, and one sprite is picked per call through the GetRandomElement extension.
 * Battle, flag, follow, afraid and error thoughts are fixed single sprites. Callers reach the
 * shared asset through CurrentBotThoughtsData, which loads it from Resources on first use and
 * caches it.
 */
using UnityEngine;

namespace Solrovik
{
	[CreateAssetMenu(fileName = "BotThoughtsData", menuName = "Npc/" + nameof(BotThoughtsData), order = 1)]
	public sealed class BotThoughtsData : ScriptableObject
	{
		[SerializeField]
		private Sprite[] _goodMoodThoughts;

		[SerializeField]
		private Sprite[] _middleMoodThoughts;

		[SerializeField]
		private Sprite[] _badMoodThoughts;

		[SerializeField]
		private Sprite _battleThought;

		[SerializeField]
		private Sprite _flagThought;

		[SerializeField]
		private Sprite _followThought;

		[SerializeField]
		private Sprite _afraidThought;

		[SerializeField]
		private Sprite _errorThought;

		private static BotThoughtsData _botThoughtsData;

		public static BotThoughtsData CurrentBotThoughtsData
		{
			get
			{
				// Unity's overloaded null check also treats a destroyed asset as null. If no asset
				// named BotThoughtsData is found in Resources, Load returns null, so each later
				// access tries the load again.
				if (_botThoughtsData == null)
				{
					_botThoughtsData = Resources.Load<BotThoughtsData>(nameof(BotThoughtsData));
				}
				return _botThoughtsData;	
			}
		}

		public Sprite BattleThought => _battleThought;

		public Sprite FlagThought => _flagThought;

		public Sprite FollowThought => _followThought;

		public Sprite AfraidThought => _afraidThought;

		public Sprite ErrorThought => _errorThought;

		public Sprite GetRandomGoodMoodThought()
		{
			return _goodMoodThoughts.GetRandomElement();
		}

		public Sprite GetRandomMiddleMoodThought()
		{
			return _middleMoodThoughts.GetRandomElement();
		}

		public Sprite GetRandomBadMoodThought()
		{
			return _badMoodThoughts.GetRandomElement();
		}
	}
}
