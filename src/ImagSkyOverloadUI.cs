using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace SyreVik
{
    /// <summary>
    /// The overload alarm of an ImagSky overload, built by IsolateRoomExt.SetImagSky over the
    /// room's own alarms. Its alarms take the RWBP text colour of the overload's work type.
    /// </summary>
    public class ImagSkyOverloadUI : MonoBehaviour
    {
        public List<Image> alarms = new List<Image>();
        public Image timerBar;
        public Text timerText;
        public float originPositionY;
        public OverloadType overloadType;
        public bool isActivated = false;

        /// <summary>
        /// Shows or hides the alarms and the timer, colouring the alarms as SetOverloadAlarmColor_Pre
        /// does.
        /// </summary>
        public void SetActive(bool state)
        {
            isActivated = state;
            Color color = UIColorManager.instance.GetRWBPTextColor((RwbpType)((int)overloadType % 100 % 4 + 1));
            foreach (Image alarm in alarms)
            {
                alarm.color = color;
                alarm.gameObject.SetActive(state);
            }
            timerBar.gameObject.SetActive(state);
            timerText.gameObject.SetActive(state);
        }

        /// <summary>
        /// Fills the timer bar by the time left and writes the seconds left.
        /// </summary>
        public void SetTimer(float remain, float max)
        {
            timerBar.fillAmount = remain / max;
            timerText.text = ((int)remain).ToString();
        }
    }
}
