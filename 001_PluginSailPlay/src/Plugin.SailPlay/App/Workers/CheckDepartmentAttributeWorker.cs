/*
 * Once a day, this worker makes sure the remote account holds the purchase attributes listed here.
 * It also makes sure there is one tag category per terminal property for this terminal, with a tag
 * carrying the property's value attached to the department. The constructor reads the terminal,
 * group, restaurant and application version once and builds the key/value pairs. Elapsed checks
 * purchase attributes first, then fetches the department tag categories. For each pair it either
 * creates the category, tag and department link (CreateTag) or adds a missing value tag to an
 * existing category (UpdateTag). A failure on one pair is logged and the loop moves on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Awesome.Worker.Base;
using Clients.SailPlay.Enums;
using Plugin.SailPlay.App.Helpers;
using Serilog;

namespace Plugin.SailPlay.App.Workers
{
    public class CheckDepartmentAttributeWorker : BaseWorker
    {
        private const string TemplateAddressAttributeName = "Адрес терминала - {0}";
        private const string TemplateNameRestaurantAttributeName = "Наименование ресторана для терминала - {0}";
        private const string TemplateNameGroupAttributeName = "Наименование группы терминала - {0}";
        private const string TemplateIdGroupAttributeName = "ID группы терминала - {0}";
        private const string TemplateNameTerminalAttributeName = "Наименование терминала - {0}";
        private const string TemplateIikoVersionAttributeName = "Версия фронта терминала - {0}";
        private const string TemplateEmployeeShiftAttributeName = "employee_with_openshift";
        private const string TemplatePaymentBINAttributeName = "payment_bin";
        private const string TemplatePaymentTypeAttributeName = "payment_type";
        private const string TemplateReadyYandexQuickPayName = "Ready_to_YA.PAY";
        
        /// <summary>
        /// Not readonly: Elapsed fills it again from the plugin context if it was null when the
        /// worker was built.
        /// </summary>
        private Clients.SailPlay.Interfaces.IDepartmentClients _clients;
        private readonly Clients.SailPlay.Interfaces.IPurchaseClient _purchaseClient;
        /// <summary>
        /// Keys are the category names, each template filled with the terminal id so every terminal
        /// gets its own categories. Values are read once at construction, so they stay as they were
        /// until the worker is created again.
        /// </summary>
        private readonly Dictionary<string?, string?> _attributes;
        /// <summary>
        /// Purchase attribute aliases that must exist; they are matched by substring, see
        /// CheckPurchaseAttribute.
        /// </summary>
        private readonly List<string> _purchaseAttributes;

        public CheckDepartmentAttributeWorker() 
            : base(nameof(CheckDepartmentAttributeWorker), 
                TimeSpan.FromDays(1),
                Log.Logger)
        {
            _clients = PluginContext.DepartmentClient!;
            _purchaseClient = PluginContext.PurchaseClient!;
            var terminal = PluginContext.Operations.GetHostTerminal();
            var terminalGroup = PluginContext.Operations.GetHostTerminalsGroup();
            var restaurant = PluginContext.Operations.GetHostRestaurant();
            var version = PluginContext.Integration.GetApplicationVersion();

            _attributes = new Dictionary<string?, string?>
            {
                { string.Format(TemplateIikoVersionAttributeName, terminal.Id), version },
                { string.Format(TemplateAddressAttributeName, terminal.Id), restaurant.Address },
                { string.Format(TemplateNameRestaurantAttributeName, terminal.Id), restaurant.Name },
                { string.Format(TemplateIdGroupAttributeName, terminal.Id), terminalGroup.Id.ToString() },
                { string.Format(TemplateNameGroupAttributeName, terminal.Id), terminalGroup.Name },
                { string.Format(TemplateNameTerminalAttributeName, terminal.Id), terminal.Name }
            };

            _purchaseAttributes = new List<string>
            {
                TemplateEmployeeShiftAttributeName,
                TemplatePaymentBINAttributeName,
                TemplateReadyYandexQuickPayName,
                TemplatePaymentTypeAttributeName,
            };
            
            // Start is called last so all fields are set before the worker can run Elapsed.
            Start();
        }

        public override void Elapsed()
        {
            // Blocks this run until the department client is available, polling every two seconds;
            // ??= stores the client so later runs skip the wait.
            while ((_clients ??= PluginContext.DepartmentClient) == null)
            {
                Thread.Sleep(TimeSpan.FromSeconds(2));
            }

            // Purchase attributes are handled before the tag category fetch, so they are still
            // checked when that fetch fails below.
            foreach (var attribute in _purchaseAttributes)
            {
                CheckPurchaseAttribute(attribute);
            }

            var category = _clients.GetDepartmentTagsCategory().Data;

            // Without a successful category list no pair can be matched, so the run ends here and
            // is tried again on the next daily tick.
            if (category == null || category.Status != ResponceStatus.OK)
            {
                Logger?.Information("[Error] Get departments tags category in error: {0}", category?.Message);
                return;
            }

            foreach (var attribute in _attributes)
            {
                try
                {
                    // Matches by substring: a category counts as found when its name contains the
                    // key. A name with extra text around the key also matches, and no second
                    // category is created for it.
                    var categoryFind = category.Categories.FirstOrDefault(category =>
                        category.Name.Contains(attribute.Key));

                    if (categoryFind == null)
                    {
                        CreateTag(attribute);
                        continue;
                    }
                    
                    UpdateTag(attribute.Value, categoryFind);
                }
                catch (Exception ex)
                {
                    // A throw from CreateTag, UpdateTag or AddTagToDepartment only skips this
                    // pair; the remaining pairs are still processed.
                    Logger?.Information(ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Reloads the full attribute list on every call, so once per alias. An alias is created
        /// only when the list was fetched successfully and no existing alias contains it, ignoring
        /// case. For example, an existing alias "PAYMENT_TYPE_X" counts as "payment_type". If the
        /// list fetch fails, nothing is created or logged.
        /// </summary>
        private void CheckPurchaseAttribute(string attribute)
        {
            var attributes = _purchaseClient?.GetPurchaseAttribute();

            if (attributes?.IsSuccessStatusCode == true &&
                !attributes.Data.Attributes.Any(q => q.Alias.ToLower().Contains(attribute.ToLower())))
            {
                var result = _purchaseClient.CreatePurchaseAttribute(attribute);
                if (result.IsSuccessStatusCode == true)
                {
                    Logger?.Information("[Success] Create purchase attribute: {@0}", result.Data);
                }
                else
                {
                    Logger?.Information(result?.ErrorException, "[Error] Create purchase attribute in error: {0}",
                        result?.ErrorException?.Message);
                }
            }
        }

        /// <summary>
        /// Creates the category named by the key, then a tag holding the value inside it, then
        /// attaches the tag to the department. A response with no data throws, which stops the
        /// chain before the later steps; Elapsed catches the exception.
        /// </summary>
        private void CreateTag(KeyValuePair<string?, string?> attribute)
        {
            var newTagsCategory = _clients.CreateTagsCategory(attribute.Key);
            var tagsCategoryId = (newTagsCategory.Data ?? throw new NullReferenceException("Error to create category tag")).Id;
            var newTag = _clients.CreateTag(attribute.Value, tagsCategoryId);
            var tagId = (newTag.Data ?? throw new NullReferenceException("Error to create tag")).Id;
            
            AddTagToDepartment(tagId);
            PrintResultAddedTagToDepartment(tagsCategoryId, attribute.Key, tagId, attribute.Value);
        }

        /// <summary>
        /// Adds the value as a new tag only when no tag in the category has a name containing it.
        /// Existing tags are left untouched, so older values stay in the category.
        /// </summary>
        private void UpdateTag(string? attributeValue, Clients.SailPlay.Models.DepartmentsCategory category)
        {
            var tag = category.Tags.FirstOrDefault(tag => tag.Name.Contains(attributeValue));
            if (tag == null)
            {
                var newTag = _clients.CreateTag(attributeValue, category.Id);
                var tagId = (newTag.Data ?? throw new NullReferenceException("Error to create tag")).Id;
                AddTagToDepartment(tagId);
                PrintResultAddedTagToDepartment(category.Id, category.Name, tagId, attributeValue);
            }
        }

        /// <summary>
        /// Turns a non-OK status into an exception, so the caller's chain stops and Elapsed logs
        /// it.
        /// </summary>
        private void AddTagToDepartment(int tagId)
        {
            var addTagResult = _clients.AddTagToDepartment(tagId);
            if (addTagResult.Data.Status != ResponceStatus.OK)
            {
                throw new Exception("Error to added tag to department");
            }
        }

        private void PrintResultAddedTagToDepartment(int categoryId,
            string? categoryName,
            int tagId,
            string? tagName)
        {
            Logger.Information(
                "Added tag to department is success:\r\nCategory id - {0}\r\nCategory name - {1}\r\nTag id - {2}\r\nTag value - {3}",
                categoryId, categoryName, tagId, tagName);
        }
    }
}
