/*
 * Lets a SwitchButton step through the configured difficulties, storing the chosen one in
 * BloodAndZombies.Difficulty and showing its name.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Solrovik
{
	public class DifficultySelection : SwitchButton
	{
		[Header("Difficulty")]
		[SerializeField] private DifficultyData[] difficultyDatas = new DifficultyData[0];

		[Header("UI")]
		public Text changedText;

		private void Awake()
		{
			onSwitchElement += SetDifficulty;
			// The last valid index of difficultyDatas; an empty array gives -1.
			maxIndex = difficultyDatas.Length - 1;
		}

		private void OnEnable()
		{
			if (BloodAndZombies.Difficulty != null)
			{
				changedText.text = BloodAndZombies.Difficulty.difficultyName;
			}
			else
			{
				// With nothing chosen yet, only the label shows the second entry, so the array
				// needs at least two entries.
				changedText.text = difficultyDatas[1].difficultyName;
			}
		}

		public void SetDifficulty(int index)
		{
			BloodAndZombies.Difficulty = difficultyDatas[index];
			changedText.text = difficultyDatas[index].difficultyName;
		}
	}
}
