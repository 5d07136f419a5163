using UnityEngine;

/// <summary>
/// Plate for the ordinary (non-breakthrough) nodes of an upgrade tree: the node's label, a back
/// coloured by state and the outline while it can be bought.
/// </summary>
public class UpgradeTreeNodePlateCommon : UpgradeTreeNodePlate
{
    private UILabel _label;

    public static UpgradeTreeNodePlateCommon Create()
    {
        return NUIElement.Create<UpgradeTreeNodePlateCommon>();
    }

    protected override void Awake()
    {
        this.GetComponent<UILabel>(ref this._label, "Label");
        base.Awake();
    }

    public override void Init(UpgradeTreeData.NodeData node_, string entity, UpgradeNodesSettings settings)
    {
        base.Init(node_, entity, settings);
        this._label.text = node_.label;
    }

    protected override void UpdateVisual()
    {
        bool upgraded = this.state == UpgradeTreeNodePlate.State.Upgraded;
        this._back.color = upgraded || this.state == UpgradeTreeNodePlate.State.Upgrading ? this._settings.btUpgradedColor : this._settings.btLockedColor;
        this._outline.alpha = this.state == UpgradeTreeNodePlate.State.Available ? 1 : 0;
        base.UpdateVisual();
    }

    protected override void OnStateChanged(bool fromInit)
    {
        // A completion not yet shown is marked as seen here, so the home screen's notice does not
        // repeat it.
        if(this.state == UpgradeTreeNodePlate.State.Upgraded && (!fromInit || this.ShouldPlayComplete()))
        {
            if(this._upgrade != null)
                this._upgrade.completePlayed = true;
            if(!fromInit)
                this.justCompleted = true;
        }
        this.stateChanged = !fromInit;
        UpdateVisual();
    }

    public override bool IsBreakthroughNode()
    {
        return false;
    }

    public override string GetDescription()
    {
        return this.node.GetNodeDescription();
    }
}
