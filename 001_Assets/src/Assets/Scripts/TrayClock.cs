/*
 * Shows local time as HH:mm and refreshes just as the minute changes: at 10:15:42.250 the next
 * check comes 17.75 seconds later.
 */
using System;
using TMPro;
using UnityEngine;

public class TrayClock : MonoBehaviour {
	float _timeUntilCheck;
	[SerializeField] TextMeshProUGUI _timeText;

	void OnEnable()
	{
		_timeUntilCheck = 0;
	}

	void Update()
	{
		_timeUntilCheck -= Time.unscaledDeltaTime;
		if(_timeUntilCheck <= 0) {
			var now = DateTime.Now;
			_timeText.text = now.ToString("HH:mm");
			_timeUntilCheck = 60f - now.Second - now.Millisecond / 1000f;
		}
	}
}
