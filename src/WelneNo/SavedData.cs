namespace WelneNo
{
    /// <summary>
    /// What a save file holds: the player's level progress and score.
    /// </summary>
    public class SavedData
    {
        private int progress;
        private int score;

        public void setProgress(int levelProgress)
        {
            progress = levelProgress;
        }

        public void setScoreAbsolute(int absoluteScore)
        {
            score = absoluteScore;
        }

        public int getProgress()
        {
            return progress;
        }

        public int getScore()
        {
            return score;
        }
    }
}
