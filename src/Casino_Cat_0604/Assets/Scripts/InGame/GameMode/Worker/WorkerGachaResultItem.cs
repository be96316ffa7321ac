/*
 * Fills one cell of the gacha result grid from a GameData.GetInfo. It covers three cases: a worker
 * id, an inventory id that carries a worker_id (shown as a conversion into pieces), and any other
 * item. The frame sprite comes from the worker's worker_rate (3, 4 or 5) or from the material's
 * rarity. Each branch sets the active state of the new hint, conversion badge, quantity text and
 * star row, so the cell never keeps a previous case's layout.
 */
using RallaLin;
using RallaLin.Asset;
using RallaLin.Config;
using RallaLin.Data;
using RallaLin.Language;
using UnityEngine;
using UnityEngine.UI;

public class WorkerGachaResultItem : MonoBehaviour {
    public Image itemBg;
    public Image itemPicture;
    public GameObject conversion;
    public Text conversionText;

    public GameObject newHintImage;

    public Text quantityText;
    public GameObject rarityLayout;
    public GameObject[] rarityStar;

    /// <summary>
    /// Check order matters: an inventory id without a worker_id above 0 skips the piece branch and
    /// is drawn as a plain item with a quantity.
    /// </summary>
    public void SetGachaResultItem(GameData.GetInfo resultItem) {
        if (RallaLin.Check.IsWorker(resultItem.id)) {
            FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(resultItem.id);

            // A worker_rate other than 3, 4 or 5 leaves itemBg with its existing sprite.
            if (workerData.worker_rate == 3) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrame");
            } else if (workerData.worker_rate == 4) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrameYellow");
            } else if (workerData.worker_rate == 5) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrameColor");
            }
            
            itemPicture.sprite = AssetManager.Instance.GetWorkerProfileSmallImage(resultItem.id);

            rarityLayout.SetActive(true);
            // Lights the first worker_rate stars, e.g. rate 4 with five entries turns on indices 0
            // to 3 and turns off index 4.
            for (int i = 0; i < rarityStar.Length; i++) {
                if (i < workerData.worker_rate) {
                    rarityStar[i].SetActive(true);
                } else {
                    rarityStar[i].SetActive(false);
                }
            }
            
            newHintImage.SetActive(true);
            conversion.SetActive(false);
            quantityText.gameObject.SetActive(false);
        } else if (RallaLin.Check.IsInventory(resultItem.id) && resultItem.worker_id > 0) {
            FileData.WorkerData workerData = DataManager.Instance.GetWorkerDataById(resultItem.worker_id);

            // The conversion badge is tinted to match the frame; for a rate outside 3 to 5 neither
            // sprite nor tint changes.
            if (workerData.worker_rate == 3) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrame");
                conversion.GetComponent<Image>().color = Color.white;
            } else if (workerData.worker_rate == 4) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrameYellow");
                conversion.GetComponent<Image>().color = ConfigManager.GetColor("color_srare_worker");
            } else if (workerData.worker_rate == 5) {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrameColor");
                conversion.GetComponent<Image>().color = ConfigManager.GetColor("color_ssrare_worker");
            }

            conversion.SetActive(true);
            // resultItem.num fills the conversion text, while the picture and the rarity come from
            // worker_id rather than id.
            conversionText.text = LanguageManager.GetText("worker_gacha_conversion", new string[] { resultItem.num.ToString() });
            
            itemPicture.sprite = AssetManager.Instance.GetWorkerPieceImage(resultItem.worker_id);
            
            rarityLayout.SetActive(true);
            for (int i = 0; i < rarityStar.Length; i++) {
                if (i < workerData.worker_rate) {
                    rarityStar[i].SetActive(true);
                } else {
                    rarityStar[i].SetActive(false);
                }
            }

            quantityText.gameObject.SetActive(false);
            newHintImage.SetActive(false);
        } else {
            // Ids with no material data get the plain frame; material rarity above 1 gets the
            // colour frame.
            if (DataManager.Instance.GetMaterialData(resultItem.id) != null) {
                FileData.MaterialData materialData = DataManager.Instance.GetMaterialData(resultItem.id);
                if (materialData.rarity > 1) {
                    itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrameColor");
                } else {
                    itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrame");
                }
            } else {
                itemBg.sprite = AssetManager.Instance.GetImage("GatchaFrame");
            }

            itemPicture.sprite = AssetManager.Instance.GetImage(resultItem.id);

            quantityText.gameObject.SetActive(true);
            // Shows the count as "x" plus num, e.g. "x3".
            quantityText.text = "x" + resultItem.num;
            
            conversion.SetActive(false);
            newHintImage.SetActive(false);
            rarityLayout.SetActive(false);
        }
    }
}
