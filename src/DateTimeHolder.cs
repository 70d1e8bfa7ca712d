namespace CALBERIA
{
    /// <summary>
    /// The time API's reply; JsonUtility fills the field of the same name.
    /// </summary>
    [System.Serializable]
    public class DateTimeHolder
    {
        public string dateTime;
    }
}
