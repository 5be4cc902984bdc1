/*
 * Gives the local player extra copies of items they gain by picking up from the ground,
 * harvesting, buying from a trader, taking from loot chests and fishing. Each gain of n units adds
 * n × (multiplier − 1) more, until carry weight or a full bag stops it. Harmony patches on game
 * methods detect each gain and call Entregar or EntregarPrefab on the shared Plugin.Inst. Dropped
 * items, items near the player's own death spot and the starting kit are not multiplied. Other
 * patches record timed, capped position marks for kills, mining, chopping and emptied smelters;
 * Update trims them every two seconds and the VeioDe methods test them by distance.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;

namespace DropTriplo
{
    // A cada item que entra, o jogo entrega cópias extras. Com 3, sai o normal e mais duas cópias.
    [BepInPlugin("renrivo.TripleDrop", "Triple Drop", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake; every patch reads the plugin through it and returns early while it is
        /// still null.
        /// </summary>
        public static Plugin Inst;
        private ConfigEntry<bool> Ligado;
        /// <summary>
        /// Read only through Multiplicador, which clamps it to 1..5.
        /// </summary>
        private ConfigEntry<int> Vezes;
        /// <summary>
        /// Time.time at which Update next trims the mark lists; it starts at 0, so the first frame
        /// trims.
        /// </summary>
        private float proximaLimpeza;
        /// <summary>
        /// Depth counter raised while EntregarPrefab adds copies; its own AddItem calls would
        /// otherwise reach AoExtraDoPeixe and deliver extras of the extras.
        /// </summary>
        private int entregando;
        /// <summary>
        /// Time of the last carry-weight message, so that message shows at most once every three
        /// seconds.
        /// </summary>
        private float ultimoAvisoPeso;
        /// <summary>
        /// Above zero only while FishingFloat.Catch runs; AoPescar raises and lowers it and
        /// AoExtraDoPeixe reads it.
        /// </summary>
        public static int Pesca;
        /// <summary>
        /// Above zero while the default kit is handed out, so AoPrefab skips those items.
        /// </summary>
        public static int IgnorarPadrao;

        // Cada marca fica com a posição e a hora em que foi feita. Depois de um tempo some sozinha.
        private class Marca { public Vector3 pos; public float quando; }
        /// <summary>
        /// Where tracked creatures died or vanished; kept 45 seconds, at most 16 entries.
        /// </summary>
        private List<Marca> mortes = new List<Marca>();
        /// <summary>
        /// Mining marks, kept 180 s, at most 24; cortes below uses the same limits.
        /// </summary>
        private List<Marca> minas = new List<Marca>();
        private List<Marca> cortes = new List<Marca>();
        /// <summary>
        /// Emptied smelter marks, kept 180 s, at most 16.
        /// </summary>
        private List<Marca> fornos = new List<Marca>();
        /// <summary>
        /// Spots where the local player died, kept two hours (7200 s), at most 12; the pickup patch
        /// checks them so loot from there is not multiplied.
        /// </summary>
        private List<Marca> minhasMortes = new List<Marca>();

        // Quem eu bati (bicho, onde estava e quando). Morrendo ou sumindo conta como morte.
        private class Alvo { public Character bicho; public Vector3 pos; public float quando; }
        /// <summary>
        /// Creatures the local player hit recently; MarcarGolpe adds them, and VigiarAlvos and
        /// MarcarMorte turn them into death marks.
        /// </summary>
        private List<Alvo> alvos = new List<Alvo>();

        // O que foi largado. Esse nunca volta multiplicado.
        private List<ItemDrop> largados = new List<ItemDrop>();

        private void Awake()
        {
            Inst = this;
            Ligado = Config.Bind("General", "Enabled", true,
                "Triples what you pick up. Your grave and the inventory from your own death stay at the normal amount. Extra copies stop at your carry weight. Only your own game needs this mod.");
            Vezes = Config.Bind("General", "Times", 3,
                "How many times the item comes in. 3 means the normal drop plus two extra copies.");

            // PatchAll applies every [HarmonyPatch] nested class in this assembly; without it
            // nothing is multiplied or marked.
            new Harmony("renrivo.TripleDrop").PatchAll(typeof(Plugin).Assembly);
            Logger.LogInfo("Triple Drop 1.0.7");
        }

        // De dois em dois segundos joga fora as marcas velhas.
        private void Update()
        {
            // Runs every frame, before the two-second gate, so a dying creature's last position is
            // caught before its object is destroyed.
            VigiarAlvos();
            if (Time.time < proximaLimpeza) return;
            // Everything below runs at most once every two seconds.
            proximaLimpeza = Time.time + 2f;
            Limpar(mortes, 45f);
            Limpar(minas, 180f);
            Limpar(cortes, 180f);
            Limpar(fornos, 180f);
            Limpar(minhasMortes, 7200f);
            // A destroyed drop compares equal to null under Unity's overloaded ==, so picked-up or
            // despawned drops leave the list here.
            for (int i = largados.Count - 1; i >= 0; i--) if (largados[i] == null) largados.RemoveAt(i);
        }

        private static void Limpar(List<Marca> lista, float vida)
        {
            float agora = Time.time;
            // Walks backwards so RemoveAt does not shift entries not yet checked. Example: vida
            // 45, mark made at 100 s, now 146 s gives 46 > 45, so it is removed.
            for (int i = lista.Count - 1; i >= 0; i--) if (agora - lista[i].quando > vida) lista.RemoveAt(i);
        }

        public int Multiplicador()
        {
            // Clamps the setting: 0 or a negative value becomes 1, which makes Ativo false, and 9
            // becomes 5. With the default 3, each unit gains two copies.
            int n = Vezes.Value;
            if (n < 1) n = 1;
            if (n > 5) n = 5;
            return n;
        }

        public bool Ativo()
        {
            // A multiplier of 1 would give zero extras, so it counts as off.
            return Ligado.Value && Multiplicador() > 1;
        }

        public void Avisar(string texto)
        {
            // Only writes to the log; EntregarPrefab uses it to report how many extras went in.
            Logger.LogInfo(texto);
        }

        // ---------- Quem eu bati e onde ----------

        public void MarcarGolpe(Character bicho)
        {
            // Players are never tracked, so their deaths never become kill marks here.
            if (bicho == null || bicho.IsPlayer()) return;
            for (int i = 0; i < alvos.Count; i++)
                if (alvos[i].bicho == bicho) { alvos[i].quando = Time.time; return; }
            // When 25 entries exist, the oldest one at index 0 goes before the new one is added,
            // so the list never grows past 25.
            if (alvos.Count > 24) alvos.RemoveAt(0);
            Alvo novo = new Alvo();
            novo.bicho = bicho;
            // Position stored now so there is a spot to record even if the creature is destroyed
            // before the next frame.
            novo.pos = bicho.transform.position;
            novo.quando = Time.time;
            alvos.Add(novo);
        }

        // Na morte o bicho pode sumir na mesma hora, então a cada frame guardo a posição dele.
        // Morreu ou sumiu, conta como morte.
        private void VigiarAlvos()
        {
            for (int i = alvos.Count - 1; i >= 0; i--)
            {
                Alvo alvo = alvos[i];
                // A destroyed creature reads as null; its last stored position becomes a death
                // mark.
                if (alvo.bicho == null) { Guardar(mortes, alvo.pos, 16); alvos.RemoveAt(i); continue; }
                alvo.pos = alvo.bicho.transform.position;
                // Dead by flag, or at zero health or below: recorded as a death and removed from
                // tracking.
                if (alvo.bicho.IsDead() || alvo.bicho.GetHealth() <= 0f) { Guardar(mortes, alvo.pos, 16); alvos.RemoveAt(i); continue; }
                // A creature left alone for over 180 s since the last hit stops being tracked and
                // leaves no mark.
                if (Time.time - alvo.quando > 180f) alvos.RemoveAt(i);
            }
        }

        public void MarcarMorte(Character bicho)
        {
            if (bicho == null) return;
            bool era = false;
            for (int i = alvos.Count - 1; i >= 0; i--)
                if (alvos[i].bicho == bicho) { era = true; alvos.RemoveAt(i); }
            // Only deaths of creatures the local player hit become marks; all other deaths are
            // ignored.
            if (!era) return;
            Guardar(mortes, bicho.transform.position, 16);
        }

        /// <summary>
        /// Capacities differ per list: 24 for mining and chopping, 16 for smelters and deaths.
        /// </summary>
        public void MarcarMina(Vector3 pos) { Guardar(minas, pos, 24); }
        public void MarcarCorte(Vector3 pos) { Guardar(cortes, pos, 24); }
        public void MarcarForno(Vector3 pos) { Guardar(fornos, pos, 16); }

        // Item largado: isto não volta multiplicado.
        public void MarcarLargado(ItemDrop drop)
        {
            if (drop == null) return;
            if (!largados.Contains(drop)) largados.Add(drop);
        }

        private static void Guardar(List<Marca> lista, Vector3 pos, int max)
        {
            // Marks are appended in time order, so index 0 is the oldest and goes first once the
            // cap is reached; with max 16 the 17th mark pushes out the first.
            if (lista.Count >= max) lista.RemoveAt(0);
            Marca m = new Marca();
            m.pos = pos;
            m.quando = Time.time;
            lista.Add(m);
        }

        public bool VeioDeMonstro(Vector3 pos)
        {
            // A point counts if it lies within 18 units of a creature death mark made in the last
            // 45 s.
            return Perto(mortes, pos, 18f, 45f);
        }

        // Se foi eu que bati na pedra ou na árvore e o que cai bate com a marcação
        public bool VeioDeMina(Vector3 pos, string prefab)
        {
            // Only names in the ore list qualify, and then only within 14 units of a mining mark
            // from the last 180 s.
            if (!EhMinerio(prefab)) return false;
            return Perto(minas, pos, 14f, 180f);
        }

        public bool VeioDeCorte(Vector3 pos, string prefab)
        {
            // Only wood-like names, within 20 units of a chopping mark from the last 180 s.
            if (!EhMadeira(prefab)) return false;
            return Perto(cortes, pos, 20f, 180f);
        }

        // Metal perto de onde eu esvaziei um forno, ou perto de qualquer forno.
        public bool VeioDeForno(Vector3 pos, string prefab)
        {
            if (!EhMetal(prefab)) return false;
            // First tries an emptied-smelter mark within 8 units; failing that, any loaded Smelter
            // within 8 units counts (64 is 8 squared).
            if (Perto(fornos, pos, 8f, 180f)) return true;
            // FindObjectsOfType scans every loaded Smelter on each call.
            Smelter[] fornalhas = UnityEngine.Object.FindObjectsOfType<Smelter>();
            if (fornalhas == null) return false;
            for (int i = 0; i < fornalhas.Length; i++)
            {
                if (fornalhas[i] == null) continue;
                if ((fornalhas[i].transform.position - pos).sqrMagnitude <= 64f) return true;
            }
            return false;
        }

        public bool FoiLargado(ItemDrop drop)
        {
            // Contains compares references, so only the exact dropped ItemDrop object matches.
            return drop != null && largados.Contains(drop);
        }

        public bool EhBolsaLocal(Inventory bolsa)
        {
            Player p = Player.m_localPlayer;
            // Reference comparison: true only for the local player's own inventory object.
            return p != null && bolsa != null && p.GetInventory() == bolsa;
        }

        // Baú de saque: não é carroça, nem lápide, nem peça construída por jogador.
        public bool BauDeLoot(Inventory bolsa)
        {
            if (bolsa == null) return false;
            // Scans every loaded Container to find the one that owns this inventory; the first
            // match decides the result.
            Container[] baus = UnityEngine.Object.FindObjectsOfType<Container>();
            if (baus == null) return false;
            for (int i = 0; i < baus.Length; i++)
            {
                Container bau = baus[i];
                if (bau == null || bau.GetInventory() != bolsa) continue;
                // Wagon storage, graves and chests a player built are all refused, so only chests
                // placed by the world count as loot.
                if (bau.m_wagon != null) return false;
                if (EhLapide(bau)) return false;
                Piece peca = bau.GetComponent<Piece>();
                // The Piece may sit on the chest itself or on one of its ancestors.
                if (peca == null) peca = bau.GetComponentInParent<Piece>();
                if (peca != null && peca.IsPlacedByPlayer()) return false;
                return true;
            }
            // An inventory that no loaded Container owns is not treated as loot.
            return false;
        }

        // Onde eu morri: o que eu pego ali volta na quantidade normal.
        public void MarcarMinhaMorte(Vector3 pos) { Guardar(minhasMortes, pos, 12); }
        /// <summary>
        /// Within 18 units of a death of the local player in the last 7200 s, pickups come back at
        /// the normal amount.
        /// </summary>
        public bool VeioDaMinhaMorte(Vector3 pos) { return Perto(minhasMortes, pos, 18f, 7200f); }

        // Lápide por componente, no próprio objeto ou acima dele, e por nome.
        private static bool EhLapide(Component coisa)
        {
            if (coisa == null) return false;
            if (coisa.GetComponent<TombStone>() != null) return true;
            // GetComponentInParent checks the object itself and then its ancestors.
            if (coisa.GetComponentInParent<TombStone>() != null) return true;
            for (Transform t = coisa.transform; t != null; t = t.parent)
            {
                string n = t.name;
                // A case-insensitive name match, through ToLower, on the object and every parent
                // up to the root catches graves that lack the component.
                if (n != null && n.ToLower().IndexOf("tomb") >= 0) return true;
            }
            return false;
        }

        // ---------- Carry weight: o extra para no peso máximo ----------

        public void Entregar(ItemDrop.ItemData modelo, int quantidade)
        {
            if (modelo == null) return;
            // Prefers the item's drop prefab; if that is missing, it looks one up in ObjectDB by
            // the shared name.
            GameObject origem = modelo.m_dropPrefab;
            if (origem == null && modelo.m_shared != null && ObjectDB.instance != null)
                origem = ObjectDB.instance.GetItemPrefab(modelo.m_shared.m_name);
            EntregarPrefab(origem, quantidade);
        }

        public void EntregarPrefab(GameObject origem, int quantidade)
        {
            // entregando above zero means this is a nested call from our own AddItem, so it
            // returns at once.
            if (!Ativo() || origem == null || quantidade < 1 || entregando > 0) return;
            // Example: 4 units picked up with a multiplier of 3 give 4 × 2 = 8 extras.
            int extras = quantidade * (Multiplicador() - 1);
            if (extras < 1) return;

            Player eu = Player.m_localPlayer;
            if (eu == null) return;
            Inventory bolsa = eu.GetInventory();
            if (bolsa == null) return;

            entregando++;
            int entraram = 0;
            bool bateuPeso = false;
            float pesoDeUm = PesoDeUm(origem);
            // The limit is read once, but the total weight is read again on each pass, since each
            // copy adds to it.
            float limite = eu.GetMaxCarryWeight();

            for (int i = 0; i < extras; i++)
            {
                // Stops before a copy would push the total past the limit plus a 0.05 margin.
                // Example: limit 300, total 299.6, one unit 0.5 gives 300.1 > 300.05, so it stops.
                // Items of near-zero weight skip this test.
                if (pesoDeUm > 0.001f && bolsa.GetTotalWeight() + pesoDeUm > limite + 0.05f) { bateuPeso = true; break; }
                // Adds one unit at a time so the weight test runs between copies; a false return
                // means no slot was left.
                bool entrou = bolsa.AddItem(origem, 1);
                if (!entrou) break;
                entraram++;
            }
            entregando--;

            // The weight message shows at most once every 3 s; inside that window a weight stop
            // falls through to the branches below.
            if (bateuPeso && Time.time - ultimoAvisoPeso > 3f)
            {
                ultimoAvisoPeso = Time.time;
                string aviso = "Carry weight is full.";
                if (entraram == 0) aviso = "Carry weight is full. The extra did not go in.";
                eu.Message(MessageHud.MessageType.Center, aviso);
            }
            else if (entraram == 0 && !bateuPeso) eu.Message(MessageHud.MessageType.Center, "Bag is full. The extra did not fit.");
            else if (entraram > 0) Avisar("Extra " + origem.name + " x" + entraram);
        }

        // Peso de uma unidade do item, do jeito que o jogo calcula.
        private static float PesoDeUm(GameObject origem)
        {
            if (origem == null) return 0f;
            ItemDrop item = origem.GetComponent<ItemDrop>();
            if (item == null || item.m_itemData == null || item.m_itemData.m_shared == null) return 0f;
            // Uses the item's own GetWeight for one unit, so the game's weight rules apply.
            return item.m_itemData.GetWeight(1);
        }

        // Quantas unidades desse item eu já tenho, pra comparar antes e depois de comprar.
        public static int Contar(string nome)
        {
            Player eu = Player.m_localPlayer;
            // A missing player or inventory, or a null or empty name, gives 0.
            if (eu == null || eu.GetInventory() == null || nome == null || nome == "") return 0;
            int soma = 0;
            List<ItemDrop.ItemData> tudo = eu.GetInventory().GetAllItems();
            // Adds up the stacks of every item whose shared name matches, across all slots.
            for (int i = 0; i < tudo.Count; i++)
                if (tudo[i] != null && tudo[i].m_shared != null && tudo[i].m_shared.m_name == nome)
                    soma += tudo[i].m_stack;
            return soma;
        }

        private static bool Perto(List<Marca> lista, Vector3 pos, float raio, float vida)
        {
            float agora = Time.time;
            // Compares squared distances to avoid square roots; a radius of 18 becomes 324.
            float r = raio * raio;
            for (int i = 0; i < lista.Count; i++)
            {
                // Marks past their lifetime are ignored even if the two-second cleanup has not
                // removed them yet.
                if (agora - lista[i].quando > vida) continue;
                if ((lista[i].pos - pos).sqrMagnitude <= r) return true;
            }
            return false;
        }

        // Idade do item no mundo, lida por reflexão.
        private static double Idade(ItemDrop drop)
        {
            try
            {
                if (drop == null) return 0;
                FieldInfo campo = typeof(ItemDrop).GetField("m_nview", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                object view = campo == null ? null : campo.GetValue(drop);
                if (view == null) return 0;
                MethodInfo checar = view.GetType().GetMethod("IsValid");
                if (checar != null && !(bool)checar.Invoke(view, null)) return 0;
                MethodInfo zdo = view.GetType().GetMethod("GetZDO");
                if (zdo != null && zdo.Invoke(view, null) == null) return 0;
                MethodInfo jeitoAntigo = typeof(ItemDrop).GetMethod("GetTimeSinceSpawned", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (jeitoAntigo == null) return 0;
                object r = jeitoAntigo.Invoke(drop, null);
                if (r is double) return (double)r;
                if (r is float) return (float)r;
            }
            catch { }
            return 0;
        }

        private static bool EhMinerio(string nome)
        {
            // Exact, case-sensitive match against fixed prefab names; a null or empty name gives
            // false. EhMadeira and EhMetal work the same way.
            if (string.IsNullOrEmpty(nome)) return false;
            string[] lista = new string[] {
                "Stone", "Flint", "Coal", "CopperOre", "TinOre", "IronScrap", "SilverOre", "Obsidian",
                "Chitin", "BlackMarble", "CopperScrap", "FlametalOre", "Sulfur", "ProustitePowder",
                "Grausten", "BlackwoodAsh", "Ashstone" };
            for (int i = 0; i < lista.Length; i++) if (nome == lista[i]) return true;
            return false;
        }

        private static bool EhMadeira(string nome)
        {
            if (string.IsNullOrEmpty(nome)) return false;
            string[] lista = new string[] {
                "Wood", "FineWood", "RoundLog", "ElderBark", "YggdrasilWood", "Blackwood",
                "Resin", "BeechSeeds", "BirchSeeds", "Acorn", "FirCone" };
            for (int i = 0; i < lista.Length; i++) if (nome == lista[i]) return true;
            return false;
        }

        private static bool EhMetal(string nome)
        {
            if (string.IsNullOrEmpty(nome)) return false;
            string[] lista = new string[] {
                "Coal", "Tar", "Copper", "Tin", "Bronze", "Iron", "Silver", "BlackMetal", "Flametal", "Eitr",
                "LinenThread" };
            for (int i = 0; i < lista.Length; i++) if (nome == lista[i]) return true;
            return false;
        }

        private static void MarcarPedra(Component pedra, HitData hit)
        {
            // Only hits whose attacker is the local player leave a mining mark, placed at the
            // rock's position rather than the hit point.
            if (Inst == null || !Inst.Ativo() || pedra == null || hit == null) return;
            Character quem = hit.GetAttacker();
            if (quem == null || quem != Player.m_localPlayer) return;
            Inst.MarcarMina(pedra.transform.position);
        }

        private static void MarcarCorteSeMeu(Component alvo, HitData hit)
        {
            // Trees, logs and destructibles follow the same rule: only the local player's hits
            // leave a chopping mark.
            if (Inst == null || !Inst.Ativo() || alvo == null || hit == null) return;
            Character quem = hit.GetAttacker();
            if (quem == null || quem != Player.m_localPlayer) return;
            Inst.MarcarCorte(alvo.transform.position);
        }

        // Golpe meu num bicho: marca o alvo.
        [HarmonyPatch(typeof(Character), "Damage")]
        private static class AoGolpe
        {
            private static void Postfix(Character __instance, HitData hit)
            {
                // Runs after Character.Damage; only hits by the local player mark the creature, so
                // kills by others are not tracked.
                if (Inst == null || !Inst.Ativo() || hit == null || __instance == null) return;
                Character quem = hit.GetAttacker();
                if (quem == null || quem != Player.m_localPlayer) return;
                Inst.MarcarGolpe(__instance);
            }
        }

        // Morte de um bicho que eu bati.
        [HarmonyPatch(typeof(Character), "OnDeath")]
        private static class AoMorrer
        {
            private static void Postfix(Character __instance)
            {
                if (Inst == null || !Inst.Ativo()) return;
                // MarcarMorte itself ignores creatures the local player never hit.
                Inst.MarcarMorte(__instance);
            }
        }

        // Minha morte: guarda a posição, o que eu pego ali não é multiplicado.
        [HarmonyPatch(typeof(Player), "OnDeath")]
        private static class AoMorrerEu
        {
            private static void Prefix(Player __instance)
            {
                // As a Prefix, it runs before the game's death handling and records where the
                // local player is at that moment.
                if (Inst == null || !Inst.Ativo() || __instance != Player.m_localPlayer) return;
                Inst.MarcarMinhaMorte(__instance.transform.position);
            }
        }

        // Mina: a posição é marcada no meu golpe.
        [HarmonyPatch(typeof(MineRock), "Damage")]
        private static class AoMinerar
        {
            private static void Postfix(MineRock __instance, HitData hit) { MarcarPedra(__instance, hit); }
        }

        // Mina: rochas de várias partes.
        [HarmonyPatch(typeof(MineRock5), "Damage")]
        private static class AoMinerar5
        {
            private static void Postfix(MineRock5 __instance, HitData hit) { MarcarPedra(__instance, hit); }
        }

        // Corte: árvore em pé.
        [HarmonyPatch(typeof(TreeBase), "Damage")]
        private static class AoCortar
        {
            private static void Postfix(TreeBase __instance, HitData hit) { MarcarCorteSeMeu(__instance, hit); }
        }

        // Corte: tronco no chão.
        [HarmonyPatch(typeof(TreeLog), "Damage")]
        private static class AoCortarTronco
        {
            private static void Postfix(TreeLog __instance, HitData hit) { MarcarCorteSeMeu(__instance, hit); }
        }

        /// <summary>
        /// Destructibles are marked as chopping targets, like trees and logs.
        /// </summary>
        [HarmonyPatch(typeof(Destructible), "Damage")]
        private static class AoQuebrar
        {
            private static void Postfix(Destructible __instance, HitData hit) { MarcarCorteSeMeu(__instance, hit); }
        }

        // Forno que eu esvazio: marca a posição.
        [HarmonyPatch(typeof(Smelter), "OnEmpty")]
        private static class AoEsvaziarForno
        {
            private static void Postfix(Smelter __instance, Humanoid user)
            {
                // The smelter must be emptied by the local player for its position to be marked.
                if (Inst == null || !Inst.Ativo() || __instance == null) return;
                if (user == null || user != Player.m_localPlayer) return;
                Inst.MarcarForno(__instance.transform.position);
            }
        }

        // O que foi largado, pra não voltar multiplicado.
        [HarmonyPatch(typeof(ItemDrop), "OnPlayerDrop")]
        private static class AoLargar
        {
            private static void Postfix(ItemDrop __instance)
            {
                // No Ativo check here, so drops are remembered even while the plugin is off.
                if (Inst == null) return;
                Inst.MarcarLargado(__instance);
            }
        }

        // Pegar do chão: conto o stack antes e depois pra saber quanto entrou.
        [HarmonyPatch(typeof(Humanoid), "Pickup")]
        private static class AoPegar
        {
            /// <summary>
            /// Stack of the ground item before pickup, set in Prefix and read in the Postfix of the
            /// same call.
            /// </summary>
            private static int stackAntes;

            private static void Prefix(GameObject go)
            {
                // Reset on each call so a null object cannot leave an older value behind.
                stackAntes = 0;
                if (go == null) return;
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item != null && item.m_itemData != null) stackAntes = item.m_itemData.m_stack;
            }

            private static void Postfix(Humanoid __instance, GameObject go, bool __result)
            {
                // A false __result means nothing was picked up.
                if (!__result || Plugin.Inst == null || !Plugin.Inst.Ativo()) return;
                if (__instance != Player.m_localPlayer || go == null) return;
                ItemDrop item = go.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null) return;
                // Items the player dropped, and items near the player's own death spot, come back
                // at the normal amount.
                if (Plugin.Inst.FoiLargado(item)) return;
                if (Plugin.Inst.VeioDaMinhaMorte(go.transform.position)) return;
                int antes = item.m_itemData.m_stack;
                // Partial pickup: stack 5 before and 2 left gives 3. If the stack is unchanged,
                // for example 5 and 5, the 5 from before is used, with 1 as the minimum.
                int quantidade = stackAntes - antes;
                if (quantidade < 1) quantidade = stackAntes;
                if (quantidade < 1) quantidade = 1;
                Plugin.Inst.Entregar(item.m_itemData, quantidade);
            }
        }

        // O kit inicial não é multiplicado.
        [HarmonyPatch(typeof(Humanoid), "GiveDefaultItems")]
        private static class AoKitInicial
        {
            /// <summary>
            /// A counter rather than a flag, so nested calls stay balanced; Postfix keeps it from
            /// going below 0.
            /// </summary>
            private static void Prefix() { Plugin.IgnorarPadrao++; }
            private static void Postfix()
            {
                Plugin.IgnorarPadrao--;
                if (Plugin.IgnorarPadrao < 0) Plugin.IgnorarPadrao = 0;
            }
        }

        // O que entra por PickupPrefab ganha as cópias extras.
        [HarmonyPatch(typeof(Humanoid), "PickupPrefab")]
        private static class AoPrefab
        {
            private static void Postfix(Humanoid __instance, GameObject prefab, int stackSize, ItemDrop.ItemData __result)
            {
                if (__result == null || Plugin.Inst == null || !Plugin.Inst.Ativo()) return;
                // Starting-kit items get no extras.
                if (Plugin.IgnorarPadrao > 0) return;
                if (__instance != Player.m_localPlayer || prefab == null) return;
                // A stackSize below 1 counts as one unit.
                int n = stackSize;
                if (n < 1) n = 1;
                Plugin.Inst.EntregarPrefab(prefab, n);
            }
        }

        // Pesca: enquanto o Catch roda, o que entra na bolsa por prefab ganha as cópias extras.
        [HarmonyPatch(typeof(FishingFloat), "Catch")]
        private static class AoPescar
        {
            /// <summary>
            /// Raised for the duration of Catch and lowered in Postfix, never below 0.
            /// </summary>
            private static void Prefix() { Plugin.Pesca++; }
            private static void Postfix() { Plugin.Pesca--; if (Plugin.Pesca < 0) Plugin.Pesca = 0; }
        }

        // O AddItem por prefab da pesca, mas só no meu inventário e com o Catch em andamento.
        [HarmonyPatch(typeof(Inventory), "AddItem", new Type[] { typeof(GameObject), typeof(int) })]
        private static class AoExtraDoPeixe
        {
            private static void Postfix(Inventory __instance, GameObject prefab, int amount, bool __result)
            {
                if (!__result || Plugin.Inst == null || !Plugin.Inst.Ativo()) return;
                // Nothing happens outside a catch, or while our own extra copies are being added.
                if (Plugin.Pesca <= 0 || Plugin.Inst.entregando > 0) return;
                // Only adds to the local player's own inventory count.
                if (!Plugin.Inst.EhBolsaLocal(__instance)) return;
                Plugin.Inst.EntregarPrefab(prefab, amount);
            }
        }

        // Compra no mercador: comparo quanto eu tinha antes e depois e entrego de novo.
        [HarmonyPatch(typeof(StoreGui), "BuySelectedItem")]
        private static class AoComprar
        {
            /// <summary>
            /// The value -1 means Prefix found no valid selected item, so Postfix does nothing.
            /// </summary>
            private static int antes;
            private static string nome;
            private static ItemDrop prefab;
            private static int pilha;

            /// <summary>
            /// Harmony injects the StoreGui private field m_selectedItem through the
            /// triple-underscore parameter name.
            /// </summary>
            private static void Prefix(Trader.TradeItem ___m_selectedItem)
            {
                antes = -1;
                nome = "";
                prefab = null;
                pilha = 0;
                if (___m_selectedItem == null || ___m_selectedItem.m_prefab == null || ___m_selectedItem.m_prefab.m_itemData == null) return;
                if (___m_selectedItem.m_prefab.m_itemData.m_shared == null) return;
                nome = ___m_selectedItem.m_prefab.m_itemData.m_shared.m_name;
                prefab = ___m_selectedItem.m_prefab;
                pilha = ___m_selectedItem.m_stack;
                // Counts before buying, so Postfix can measure what actually arrived.
                antes = Plugin.Contar(nome);
            }

            private static void Postfix()
            {
                if (antes < 0 || Plugin.Inst == null || prefab == null) return;
                // Example: 10 before and 15 after gives 5, so with a multiplier of 3 ten more are
                // delivered. If the difference is below 1, the trade stack is used instead.
                int quanto = Plugin.Contar(nome) - antes;
                if (quanto < 1) quanto = pilha;
                // Nothing is delivered unless the count actually rose, so a refused purchase gives
                // nothing.
                if (quanto < 1 || Plugin.Contar(nome) <= antes) return;
                Plugin.Inst.Entregar(prefab.m_itemData, quanto);
            }
        }

        // Tirar um item do baú de loot.
        [HarmonyPatch(typeof(Inventory), "MoveItemToThis", new Type[] { typeof(Inventory), typeof(ItemDrop.ItemData) })]
        private static class AoTirarUm
        {
            // Item, stack and source saved in Prefix for the Postfix of the same move.
            private static ItemDrop.ItemData pendente;
            private static int stackPendente;
            private static Inventory origemPendente;
            private static bool loot;

            private static void Prefix(Inventory __instance, Inventory fromInventory, ItemDrop.ItemData item)
            {
                loot = false;
                if (Plugin.Inst == null || !Plugin.Inst.Ativo() || item == null) return;
                if (!Plugin.Inst.EhBolsaLocal(__instance)) return;
                // Only moves from a loot chest into the local player's own inventory count.
                if (!Plugin.Inst.BauDeLoot(fromInventory)) return;
                pendente = item;
                stackPendente = item.m_stack;
                origemPendente = fromInventory;
                loot = true;
            }

            private static void Postfix()
            {
                if (!loot || Plugin.Inst == null) return;
                loot = false;
                int quanto = stackPendente;
                // If the item is still in the chest, only the part that left counts: a stack of 20
                // with 8 left gives 12. If it left entirely, the full saved stack counts.
                if (origemPendente != null && pendente != null)
                {
                    List<ItemDrop.ItemData> restam = origemPendente.GetAllItems();
                    for (int i = 0; i < restam.Count; i++)
                        if (restam[i] == pendente) quanto = stackPendente - pendente.m_stack;
                }
                Plugin.Inst.Entregar(pendente, quanto);
                // Clears the references so a later call cannot reuse them.
                pendente = null;
                origemPendente = null;
            }
        }

        /// <summary>
        /// Moves of part of a stack: the requested amount is credited only if the move returned
        /// true.
        /// </summary>
        [HarmonyPatch(typeof(Inventory), "MoveItemToThis", new Type[] { typeof(Inventory), typeof(ItemDrop.ItemData), typeof(int), typeof(int), typeof(int) })]
        private static class AoTirarParte
        {
            // Harmony's __state carries the Prefix decision to the Postfix of the same call.
            private static void Prefix(Inventory __instance, Inventory fromInventory, ref bool __state)
            {
                __state = false;
                if (Plugin.Inst == null || !Plugin.Inst.Ativo()) return;
                if (!Plugin.Inst.EhBolsaLocal(__instance)) return;
                if (!Plugin.Inst.BauDeLoot(fromInventory)) return;
                __state = true;
            }

            private static void Postfix(ItemDrop.ItemData item, int amount, bool __result, bool __state)
            {
                if (!__state || !__result || Plugin.Inst == null) return;
                Plugin.Inst.Entregar(item, amount);
            }
        }

        [HarmonyPatch(typeof(Inventory), "MoveAll")]
        private static class AoTirarTudo
        {
            // o stack da pilha antes de mover, pra diferença virar o que entrou na bolsa
            private class Pilha { public ItemDrop.ItemData item; public int stack; }
            /// <summary>
            /// Snapshot of every stack in the chest before MoveAll; null means this MoveAll is not
            /// from a loot chest.
            /// </summary>
            private static List<Pilha> antes;
            private static Inventory origem;

            private static void Prefix(Inventory __instance, Inventory fromInventory)
            {
                antes = null;
                if (Plugin.Inst == null || !Plugin.Inst.Ativo()) return;
                if (!Plugin.Inst.EhBolsaLocal(__instance)) return;
                if (!Plugin.Inst.BauDeLoot(fromInventory)) return;
                origem = fromInventory;
                antes = new List<Pilha>();
                List<ItemDrop.ItemData> tudo = fromInventory.GetAllItems();
                for (int i = 0; i < tudo.Count; i++)
                {
                    if (tudo[i] == null) continue;
                    Pilha p = new Pilha();
                    p.item = tudo[i];
                    p.stack = tudo[i].m_stack;
                    antes.Add(p);
                }
            }

            private static void Postfix()
            {
                if (antes == null || Plugin.Inst == null) return;
                // Takes local copies and clears the fields before delivering, so the next MoveAll
                // starts from null.
                List<Pilha> lista = antes;
                Inventory seca = origem;
                antes = null;
                origem = null;
                for (int i = 0; i < lista.Count; i++)
                {
                    // For each stack: if it is still in the chest, the amount that left counts, so
                    // 30 with 10 left gives 20; otherwise the full snapshot counts. A stack that
                    // did not move gives 0, which EntregarPrefab ignores.
                    int quanto = lista[i].stack;
                    if (seca != null)
                    {
                        List<ItemDrop.ItemData> restam = seca.GetAllItems();
                        for (int j = 0; j < restam.Count; j++)
                            if (restam[j] == lista[i].item) quanto = lista[i].stack - lista[i].item.m_stack;
                    }
                    Plugin.Inst.Entregar(lista[i].item, quanto);
                }
            }
        }

        // Colher: só conta se não estava colhido antes e ficou colhido agora.
        [HarmonyPatch(typeof(Pickable), "Interact")]
        private static class AoColher
        {
            /// <summary>
            /// True if the plant was already picked, globally or locally, before this Interact.
            /// </summary>
            private static bool estava;
            private static void Prefix(bool ___m_picked, bool ___m_pickedLocal) { estava = ___m_picked || ___m_pickedLocal; }

            private static void Postfix(Pickable __instance, Humanoid character, bool ___m_picked, bool ___m_pickedLocal)
            {
                if (estava || Plugin.Inst == null || !Plugin.Inst.Ativo() || __instance == null) return;
                if (character != Player.m_localPlayer) return;
                // Only a change from unpicked to picked counts, so interacting with an already
                // picked plant gives nothing.
                if (!___m_pickedLocal && !___m_picked) return;
                if (__instance.m_itemPrefab == null) return;
                ItemDrop item = __instance.m_itemPrefab.GetComponent<ItemDrop>();
                if (item == null || item.m_itemData == null) return;
                // The extras are based on the plant's m_amount, at least 1, and not on what the
                // inventory received.
                int quantidade = __instance.m_amount;
                if (quantidade < 1) quantidade = 1;
                Plugin.Inst.Entregar(item.m_itemData, quantidade);
            }
        }
    }
}
