namespace Lander
{
    public interface IPlayerInput
    {
        void OnButtonPressed(ShipController controller);

        void OnPointerMoved(PointerEvent pointerEvent);

        void OnButtonReleased(ShipController controller);

        void Reset();

        void OnButtonHeld(ShipController controller);

        void SetPlayerIndex(int index);

        int GetPlayerIndex();
    }
}
