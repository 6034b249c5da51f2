/*
 * Tooltip that names and describes an item and places itself at a given world position. The first
 * Init picks its text from an item key: a string key for double cards, troops, glyphs or
 * resources, or an int id looked up in ItemConfig. The second Init takes ready-made text and can
 * enable the root's collider. Both end in _initPos, which chooses the pivot from where the point
 * falls on screen. Clicking the root pops ItemInfoWin.
 */
using UnityEngine;
using System;

public class ItemInfoPopup : MonoBehaviour
{
	public UIWidget root;
	public UILabel lbl_name;
	public UILabel lbl_content;
	
	void Start() {
		UIEventListener.Get(root.gameObject).onClick += onClick;
	}
	
	private void onClick(GameObject go)
	{
	    MyPage.RootPopDown("ItemInfoWin");
	}
	
	public void Init(object info, int level, Vector3 pos)
	{
		root.pivot = UIWidget.Pivot.Center;
	    if (info is string)
		{
	        // The exact keys are tested before the prefix tests, so "dexp3" never reaches the
	        // later branches.
	        if (info.Equals("dexp3"))
			{
	            lbl_name.text = Localization.Get("double-exp-card");
	            lbl_content.text = Localization.Format("double-exp-desc", 3);
	        }
			else if (info.Equals("dgold3"))
			{
	            lbl_name.text = Localization.Get("double-gold-card");
	            lbl_content.text = Localization.Format("double-gold-desc", 3);
	        }
			else if (((string)info).StartsWith("troop"))
			{
	            // "troop12" gives entity id 12; Convert.ToInt32 throws FormatException if the rest
	            // is empty or not numeric.
	            int entityID = Convert.ToInt32(((string)info).Replace("troop", string.Empty));
	            EnetityInfo entityInfo = Grid.GetEnetityInfoByID(entityID);
	            lbl_name.text = Localization.Get((string)entityInfo.name);
	            // Both labels get the entity's localized name.
	            lbl_content.text = Localization.Get((string)entityInfo.name);
	        }
			else if (((string)info).StartsWith("glyphs"))
			{
	            // "glyphs7" gives glyph config 7, whose troop field picks the entity named in the
	            // content, followed by the level and the word for glyphs.
	            int glyphID = Convert.ToInt32(((string)info).Replace("glyphs", string.Empty));
	            GlyphsConfigExpand glyphsConfig = Grid.GetGlyphsConfig(glyphID);
				EnetityInfo troopInfo = Grid.GetEnetityInfoByID((int)glyphsConfig.troop);
	            lbl_name.text = Localization.Get("glyphs");
				lbl_content.text = string.Format("{0} {1} {2}", Localization.Get((string)troopInfo.name), 
				                                 Localization.Format("lv-display", glyphsConfig.lv), 
				                                 Localization.Get("glyphs"));
	        }
			else
			{
				// Only "g", "c" and "e" set a name here; for any other key the name keeps its
				// earlier text.
				if(info.Equals("g"))
				{
					lbl_name.text = Localization.Get("gold");
				}
				else if(info.Equals("c"))
				{
					lbl_name.text = Localization.Get("crystal");
				}
				else if(info.Equals("e"))
				{
					lbl_name.text = Localization.Get("exp");
				}
				// The content key is built from the raw string, so "g" reads item_desc_g.
				lbl_content.text = Localization.Get(string.Format("item_desc_{0}", info));
			}
	    }
		else if (info is int)
		{
	        int itemID = (int)info;
	        ItemProperty tempData = Singleton<ItemConfig>.Instance.GetItemProperty(itemID);
	        // An unknown id leaves both labels unchanged.
	        if (tempData != null)
			{
	            lbl_name.text = Localization.Get((string)tempData.name);
	            if (tempData.type.Equals("equipment"))
				{
					// level drives both the quality text and the equipment effect text.
					string class_quality = MyUtils.GetQualityDisplay(level);
	                string describ = tempData.GetDescribtion(false);
	                EquipmentEffectData equipData = Singleton<EquipmentConfig>.Instance.GetConfig((int)tempData.id);
	                // Without an equipment config the content keeps its previous text.
	                if (equipData != null)
					{
	                    // Argument order places quality first, then the tinted effect, then the
	                    // description after a blank line.
	                    lbl_content.text = string.Format("{2}\n[5EB4A9]{1}[-]\n\n{0}", describ, equipData.GetEffectDesc(level), class_quality);
	                }
	            }
				else
				{
					lbl_content.text = tempData.GetDescribtion(false);
				}
	        }
	    }
		// Positioning runs for every info type, including keys that matched no branch.
		_initPos(pos);
	}
	
	public void Init(string title, string content, Vector3 pos, bool enableCollider = false)
	{
		root.pivot = UIWidget.Pivot.Center;
		lbl_name.text = title;
		lbl_content.text = content;
		_initPos(pos);
		
		// Only this overload toggles the collider; the other Init leaves it as it was.
		var tempCollider = root.GetComponent<Collider>();
		if (tempCollider != null) {
			tempCollider.enabled = enableCollider;
		}
	}
	
	private void _initPos(Vector3 pos)
	{
		// Pixel size times pixelSizeAdjustment gives the screen size in UI units, the same units
		// as the localPosition tested below.
		var screenHeight = UIRoot.list[0].pixelSizeAdjustment * GameCamera.instance.uiCamera.pixelHeight;
		var screenWidth = UIRoot.list[0].pixelSizeAdjustment * GameCamera.instance.uiCamera.pixelWidth;
		root.transform.position = pos;
		// The world point is applied first and then read back as a local position, so the tests
		// compare the point in the root's parent space.
		pos = root.transform.localPosition;
		// Points left of 0.2 × width get a left pivot, so the popup opens rightwards, and points
		// above 0.3 × height a top pivot, so it opens downwards; the two combine into a corner pivot.
		if (pos.x < (0.2f * screenWidth)) 
		{
			root.pivot = UIWidget.Pivot.Left;
		}
		else 
		{
			root.pivot = UIWidget.Pivot.Right;
		}
		if (pos.y > (0.3f * screenHeight)) {
			root.pivot = root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.TopRight : UIWidget.Pivot.TopLeft;
		}
		else {
			root.pivot = root.pivot == UIWidget.Pivot.Right ? UIWidget.Pivot.BottomRight : UIWidget.Pivot.BottomLeft;
		}
	}
}
