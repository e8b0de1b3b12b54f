/// <summary>
/// Unlock-list entry with an item's ID, type and unparsed Premium text.
/// </summary>
public struct UnlockItem
{
	public int m_id;
	
	public string m_type;
	
	public string m_premium;
	
	public UnlockItem (int id, string type, string premium)
	{
		m_id = id;
		m_type = type;
		m_premium = premium;
	}
}
