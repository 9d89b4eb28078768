/// <summary>
/// Switch-driven block that is also notified by a BtmBlockSwitch.
/// </summary>
public abstract class BlockSwitchObserver : BtmBlockBase, Observer<BtmBlockSwitch>
{
  public abstract void Notify(BtmBlockSwitch _concreteObserver);
  public abstract UnityEngine.Vector3 GetLinkAnchor();
  public abstract BtmBlockSwitch.SwitchIconID GetSwitchID();
}
