namespace Lander
{
    public interface IShipListener
    {
        void OnAirDepleted(ShipController controller);

        void OnLevelStarted(LevelInfo levelInfo);

        void OnCrashed(ShipController controller);

        void Reset();

        void OnShipDisposed(ShipController controller);

        void UpdateScore(int score);

        int GetScore();
    }
}
