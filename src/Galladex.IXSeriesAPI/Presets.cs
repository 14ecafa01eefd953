/*
 * Tracks preset slots and sends the commands that recall, store, rename and choose the start-up
 * preset. The constructor builds one read-only title property per PresetSlotName value, keyed by
 * the slot's description under the path prefix. The current and initial slot properties are stored
 * as descriptions, and their formatters map them back to the enum to find the matching title.
 * Recall reads the device data store before sending, while the other commands are sent without
 * checks.
 */
using Galladex.Utilities;
using Galladex.Utilities.Logging;

namespace Galladex.IXSeriesAPI
{
    public class Presets : LoggingRoot
    {
        private string path;
        private IXController controller;
        /// <summary>
        /// One title property per enum value, filled in the constructor, so Title never misses for
        /// a defined slot.
        /// </summary>
        private Dictionary<PresetSlotName, IXReadOnlyProperty<string>> presetTitles;
        private IXReadOnlyProperty<string> currentLoadedSlot;
        private IXReadOnlyProperty<string> initialLoadedSlot;
        private IXReadOnlyProperty<bool> isCurrentPresetEdited;


        public IIXReadOnlyProperty<string> Title(PresetSlotName slot) => presetTitles[slot];
        public IIXReadOnlyProperty<string> CurrentLoadedSlot => currentLoadedSlot;
        public IIXReadOnlyProperty<string> InitialLoadedSlot => initialLoadedSlot;
        public IIXReadOnlyProperty<bool> IsCurrentPresetEdited => isCurrentPresetEdited;

        public Presets(IXController controller, string path)
        {
            this.path = path;
            this.controller = controller;

            presetTitles = new Dictionary<PresetSlotName, IXReadOnlyProperty<string>>();
            foreach (PresetSlotName slot in Enum.GetValues(typeof(PresetSlotName)))
            {
                var slotName = slot.GetDescription();
                presetTitles[slot] = new(controller)
                {
                    DBKey = $"{path}{slotName}/title",
                    Formatter = v => slotName + ": " + v,
                };
            }
            currentLoadedSlot = new(controller)
            {
                DBKey = $"{path}currentLoadedSlot",
                Formatter = v => $"{presetTitles[v.GetEnumValueFromDescription<PresetSlotName>()]}"
            };
            initialLoadedSlot = new(controller)
            {
                DBKey = $"{path}initialLoadedSlot",
                Formatter = v => $"{presetTitles[v.GetEnumValueFromDescription<PresetSlotName>()]}"
            };
            isCurrentPresetEdited = new(controller)
            {
                DBKey = $"{path}isCurrentPresetEdited",
            };
        }

        /// <summary>
        /// Builds "description: value" strings from each slot's current raw value rather than
        /// through the formatter.
        /// </summary>
        public IEnumerable<string> GetTitles()
        {
            List<string> titles = [];
            foreach (var title in presetTitles)
                titles.Add(title.Key.GetDescription() + ": " + title.Value.GetValue());
            return titles;
        }

        public async Task RecallPreset(PresetSlotName slot)
        {
            // Guards run in order. When disconnected it returns silently, while missing device
            // data or an empty slot logs the reason, and in each case nothing is sent.
            if(!controller.IsConnected)
                return;

            var slotName = slot.GetDescription();
            // Checked first so the slot data lookup is only tried once the device store has
            // entries.
            if (controller.IXData.Device.Count == 0)
            {
                LogInformation("Presets: No device data available, cannot recall preset " + slotName);
                return;
            }
            // A slot counts as empty when its "{path}{slot}/data" entry casts to a null or empty
            // string.
            if (string.IsNullOrEmpty((string?)controller.IXData.Device[$"{path}{slotName}/data"]))
            {
                LogInformation("Presets: Preset " + slotName + " is empty, cannot recall");
                return;
            }

            await controller.SendCommand("recallPreset", new { slot = slotName });
        }

        /// <summary>
        /// stores the current preset in the given slot
        /// </summary>
        public async Task StorePreset(PresetSlotName slot)
        {
            await controller.SendCommand("storePreset", new { slot = slot.GetDescription() });
        }

        /// <summary>
        /// Sends the slot description as the preset to load at start-up. No connection or content
        /// check is made here.
        /// </summary>
        public async Task SetInitialPreset(PresetSlotName slot)
        {
            await controller.SendCommand("setInitialLoadPreset", new { slot = slot.GetDescription() });
        }

        /// <summary>
        /// sets the name of the given slot to the new title
        /// </summary>
        public async Task SetPresetTitle(PresetSlotName slot, string title)
        {
            var args = new Dictionary<string, object>
            {
                { "slot", slot.GetDescription() },
                { "title", title }
            };
            await controller.SendCommand("setPresetTitle", args);
        }
    }
}
