/*
 * Points this object's mesh at a named texture in an atlas through AtlasResources.UVLoad. It does
 * so once on Start from the inspector values, and again whenever a SetTexture overload is called;
 * each overload stores its arguments before loading.
 */
using UnityEngine;

public class AtlasLabel : MonoBehaviour
{
	public AtlasResources.AtlasType m_atlasType;
	public string m_textureName = "write the desired texture name here";
	
	void Start()
	{
		SetTexture();
	}
	
	public void SetTexture(string textureName, AtlasResources.AtlasType atlasType)
	{
		m_atlasType = atlasType;
		m_textureName = textureName;
		AtlasResources.UVLoad(transform, m_textureName, m_atlasType, false);
	}
	
	public void SetTexture(string textureName)
	{
		m_textureName = textureName;
		AtlasResources.UVLoad(transform, m_textureName, m_atlasType, false);
	}
	
	public void SetTexture()
	{
		AtlasResources.UVLoad(transform, m_textureName, m_atlasType, false);
	}
}
