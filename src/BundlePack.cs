/*
 * Describes a purchasable bundle with its ID, premium flag, reward, odd and diamond costs and buff
 * kind. Its helpers build display and price text from LangText entries. Costs are stored negated,
 * so the cost getters return negative values.
 */
using System;

public class BundlePack {
    private int m_bundleID = 0;
    private bool m_premium = false;
    private int m_costOdd = 0;
    private int m_costDiamonds = 0;
    private int m_reward = 0;
    private BuffsType m_buffsType;

    public enum BuffsType { ENERG, DAY_PASS, WEEKEND_PASS, XP_BOOST, MONEY, DIAMOND, ITEMPACK}


    /// <summary>
    /// costOdd and costDiamonds arrive positive and are stored as negatives; for example,
    /// costDiamonds 50 is held as -50.
    /// </summary>
    public BundlePack(int bundleID, bool premium, int reward, int costOdd, int costDiamonds, BuffsType buffsType){
        this.m_bundleID = bundleID;
        this.m_premium = premium;
        this.m_reward = reward;
        this.m_costOdd = -costOdd;
        this.m_costDiamonds = -costDiamonds;
        this.m_buffsType = buffsType;
    }

    public static readonly string[] m_bundlesID = new string[6]{ "pack1", "pack2", "pack3", "pack04", "pack5", "pack6" };

    public int GetBundleID(){
        return this.m_bundleID;
    }

    public BuffsType GetBuffsType(){
        return this.m_buffsType;
    }

    public int GetCostOdd(){
        return this.m_costOdd;
    }

    public int GetCostDiamonds(){
        return this.m_costDiamonds;
    }

    public int GetReward(){
        return this.m_reward;
    }

    /// <summary>
    /// Picks localised text by buff kind. ENERG replaces _VALUE with the reward, and MONEY and
    /// DIAMOND append the reward and a trailing symbol. ITEMPACK matches no case and returns an
    /// empty string.
    /// </summary>
    public string GetStringFormat(){
        string _string = string.Empty;
        switch (this.m_buffsType){
            case BuffsType.ENERG:
                _string = LangText.GetText("ON_RECHARGE_ENERGY").Replace("_VALUE",m_reward.ToString());
            break;
            case BuffsType.DAY_PASS: 
                _string = LangText.GetText("ON_DAY_PASS") + " " + LangText.GetText("ON_PACK");
            break;
            case BuffsType.WEEKEND_PASS:
                _string = LangText.GetText("ON_WEEKEND_PASS") + " " + LangText.GetText("ON_PACK");
            break;
            case BuffsType.XP_BOOST:
                _string = LangText.GetText("ON_XP_BOOST") + " " + LangText.GetText("ON_PACK");
            break;
            case BuffsType.MONEY:
                _string = LangText.GetText("ON_PACK") + " " + this.m_reward + "  { ";
            break;
            case BuffsType.DIAMOND:
                _string = LangText.GetText("ON_PACK") + " " + this.m_reward.ToString() + " [ ";
            break;
        }
        return _string;
    }

    /// <summary>
    /// DIAMOND bundles show the BUY text. Every other kind shows the diamond cost flipped back to
    /// positive, so a stored -50 reads "50 [".
    /// </summary>
    public string GetStringCost(){
        string _string = string.Empty;
        if (m_buffsType == BuffsType.DIAMOND){
            _string = LangText.GetText("BUY");
        } else {
            _string = (this.m_costDiamonds * -1).ToString() + " [";
        }
        return _string;
    }
}
