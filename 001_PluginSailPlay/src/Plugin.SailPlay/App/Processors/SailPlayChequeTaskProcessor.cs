/*
 * Builds extra receipt text from the SailPlay loyalty data stored on an order, to be printed after
 * the cheque for that order. BeforeDoCheckAction loads the order, reads the marketing calculation
 * kept on it, and continues only when that calculation's status is Ok. It then appends up to four
 * sections to one XML markup: order text blocks, gift items, discount lines and a bonus balance
 * summary. Each section sits in its own try block, so a failure there is logged and only that
 * section is lost. Register hands a new instance to the front API and returns the registration
 * handle, or null if registration threw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Plugin.SailPlay.App.Extensions.Order.SailPlay;
using Plugin.SailPlay.App.Helpers;
using Resto.Front.Api;
using Resto.Front.Api.Data.Device;
using Resto.Front.Api.Data.Device.Results;
using Resto.Front.Api.Data.Device.Tasks;
using Resto.Front.Api.Data.Orders;
using Resto.Front.Api.Data.Print;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.Devices;
using Resto.Front.Api.Exceptions;
using Resto.Front.Api.UI;
using Serilog;

namespace Plugin.SailPlay.App.Processors
{
    public sealed class SailPlayChequeTaskProcessor : MarshalByRefObject, IChequeTaskProcessor
    {
        public bool IsPrimary
            => false;

        public SailPlayChequeTaskProcessor()
        {
        }

        /// <summary>
        /// Returning null gives this remoted object an infinite .NET remoting lease, so the proxy
        /// held by the front application is not collected while the plugin runs.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }

        public void BeforePayIn(ICashRegisterInfo device, decimal sumToPayIn, bool isCloseSession,
            IUser cashier, IViewManager viewManager)
        {
        }

        public void BeforePayOut(ICashRegisterInfo device, decimal availableSum, ref decimal sumToPayOut, bool isCloseSession, IUser cashier, IViewManager viewManager)
        {
        }

        public void AfterDoCheckAction(ChequeTask chequeTask, PostResult result, ICashRegisterInfo device,
            IViewManager viewManager)
        {
        }

        public void AfterPayIn(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterPayOut(ICashRegisterInfo device, decimal sum, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterXReport(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }

        public void AfterZReport(ICashRegisterInfo device, PostResult result, IUser authUser,
            IViewManager viewManager)
        {
        }

        public void BeforeXReport(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void BeforeZReport(ICashRegisterInfo device, decimal cashRest, IUser authUser,
            IViewManager viewManager)
        {
        }

        /// <summary>
        /// Returns one after-cheque document whose markup is built section by section from the
        /// order's stored SailPlay data; null when there is no order or no usable calculation, and
        /// an empty result when anything outside the section blocks throws.
        /// </summary>
        public BeforeDoCheckActionResult BeforeDoCheckAction(ChequeTask chequeTask, ICashRegisterInfo device,
            CashRegisterChequeExtensions chequeExtensions, IViewManager viewManager)
        {
            try
            {
                Log.Information("{MethodName} {@Device}", nameof(BeforeDoCheckAction), device);

                // A cheque not tied to an order gets no loyalty markup, so null is returned before
                // any order lookup.
                if (chequeTask?.OrderId is null)
                {
                    return null;
                }

                var order = PluginContext.Operations.GetOrderById(chequeTask.OrderId.Value);

                // Root of the printed markup; every section below is added as a child of this
                // element, in the order the blocks run.
                var afterCheque = new XElement("left");

                var calc = order.GetMarketingActionCalcData();

                // A missing or failed calculation means there is nothing trustworthy to print, so
                // no extra document is produced.
                if (calc is null || calc.Status != Clients.SailPlay.Enums.ResponceStatus.Ok)
                {
                    return null;
                }

                // With bonus write-off disabled, points count as zero, so they drop out of the
                // written-off line, the total discount and the balance after the operation.
                var points = PluginContext.Config.EnabledBonusWriteOff ? order.GetSailPlayPointsCount() : 0;

                var discountPoints = order.GetSailPlayDiscountPointsCount();

                try
                {
                    if (calc.Cart.TextBlocks.Any())
                    {
                        afterCheque.Add(new XElement("line"));

                        afterCheque.Add(new XElement("left", CultureHelper.GetCultureString("string_more_about_order")));

                        // An "np" element goes between blocks but not after the last one: with
                        // three blocks, indexes 0 and 1 get one, while index 2 is skipped because
                        // Count 3 equals 2 + 1.
                        calc.Cart.TextBlocks.Select((text, index) => new { text, index }).ToList().ForEach(item =>
                        {
                            var value = item.text.Value;

                            afterCheque.Add(new XElement("left", value));

                            if (calc.Cart.TextBlocks.Count != item.index + 1)
                            {
                                afterCheque.Add(new XElement("np"));
                            }
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }

                try
                {
                    // Only product items that the order marks as gifts are listed; other item
                    // kinds are filtered out before the cast, so the cast never yields null here.
                    var positions = order.Items.Where(item => item is IOrderProductItem)
                        .Where(item => order.PositionIsGift(item.Id))
                        .Select(item => item as IOrderProductItem);

                    if (positions.Any())
                    {
                        afterCheque.Add(new XElement("line"));

                        afterCheque.Add(new XElement("left", CultureHelper.GetCultureString("string_gifts")));

                        positions.ToList().ForEach(item =>
                        {
                            // The leading space indents each gift name under its heading.
                            afterCheque.Add(new XElement("left", $" {item.Product.Name}"));
                        });
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }

                decimal totalDiscount;

                try
                {
                    // Example: 50 written-off points plus 12.5 discount points gives 62.5, printed
                    // as "-62.50"; the points line itself is unformatted, so it prints "-50".
                    totalDiscount = discountPoints + points;

                    if (totalDiscount > 0)
                    {
                        afterCheque.Add(new XElement("line"));

                        // When total is positive but points are zero, only the discount lines and
                        // total are printed.
                        if (points > 0)
                        {
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", CultureHelper.GetCultureString("string_written_off_bonuses")),
                                new XAttribute("right", $"-{points}")));
                        }

                        if (discountPoints > 0)
                        {
                            afterCheque.Add(new XElement("pair",
                                new XAttribute("left", CultureHelper.GetCultureString("string_stock_discount")),
                                new XAttribute("right", $"-{discountPoints:0.00}")));

                            // Lists each cart position whose new price is below its price; a
                            // position at 300 reduced to 270 prints "-30.00".
                            calc.Cart.Positions.Where(item => item.Price - item.NewPrice > 0)
                                .ToList()
                                .ForEach(item =>
                                {
                                    var currentDiscount = item.Price - item.NewPrice;

                                    // If the SKU lookup throws, the name stays empty and the
                                    // discount line is still printed with a blank label.
                                    var name = "";

                                    try
                                    {
                                        name = ProductHelpers.GetProductByNumber(item.Product.Sku).Name;
                                    }
                                    catch (Exception e)
                                    {
                                        Log.Error(e, e.Message);
                                    }

                                    afterCheque.Add(new XElement("pair",
                                        new XAttribute("left", $" {name}"),
                                        new XAttribute("right", $"-{currentDiscount:0.00}")));
                                });
                        }

                        afterCheque.Add(new XElement("line"));

                        afterCheque.Add(new XElement("pair",
                            new XAttribute("left", CultureHelper.GetCultureString("string_total_discount")),
                            new XAttribute("right", $"-{totalDiscount:0.00}")));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }

                try
                {
                    // The balance summary needs check-in data from the order; without it the whole
                    // section is left out.
                    var checkinData = order.GetCheckinData();

                    if (checkinData is not null)
                    {
                        afterCheque.Add(new XElement("line"));

                        afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_bonuses_before_surgery")),
                            new XAttribute("right", $"{checkinData.TotalPoints}")));

                        // The accumulated figure is the cart's TotalPoints from the calculation,
                        // not from the check-in data.
                        afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_accumulated_bonuses")),
                            new XAttribute("right", $"{calc.Cart.TotalPoints}")));

                        afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_written_off_bonuses")),
                            new XAttribute("right", $"{points}")));

                        afterCheque.Add(new XElement("line"));

                        // Example: 100 points before, 50 written off, 12 accumulated gives 100 -
                        // 50 + 12 = 62.
                        var newBonuses = checkinData.TotalPoints - points + calc.Cart.TotalPoints;

                        afterCheque.Add(new XElement("pair", new XAttribute("left", CultureHelper.GetCultureString("string_bonus_after_surgery")),
                            new XAttribute("right", $"{newBonuses}")));
                    }
                }
                catch (Exception e)
                {
                    Log.Error(e, e.Message);
                }

                // All sections share one document, so the markup is returned even when every
                // section was empty or failed, leaving only the root element.
                return new BeforeDoCheckActionResult
                {
                    AfterCheque = new List<Document>
                    {
                        new()
                        {
                            Markup = afterCheque
                        }
                    }
                };
            }
            catch (Exception e)
            {
                // An exception outside the section blocks, such as a failed order lookup, yields
                // an empty result rather than null.
                Log.Error(e, e.Message);
                return new BeforeDoCheckActionResult();
            }
        }

        /// <summary>
        /// Returns the handle from RegisterChequeTaskProcessor; the caller keeps it and disposes it
        /// to unregister, and must handle null when registration failed.
        /// </summary>
        public static IDisposable Register()
        {
            IDisposable registration = null;

            try
            {
                registration = PluginContext.Operations.RegisterChequeTaskProcessor(new SailPlayChequeTaskProcessor());

                Log.Information("{ProcessorName} was registered.", nameof(SailPlayChequeTaskProcessor));
            }
            catch (LicenseRestrictionException e)
            {
                // A licence restriction is logged with a fixed message naming the processor, while
                // other exceptions are logged with their own message; both leave the handle null.
                Log.Error(e, "{ProcessorName} was not registered.", nameof(SailPlayChequeTaskProcessor));
            }
            catch (Exception e)
            {
                Log.Error(e, e.Message);
            }

            return registration;
        }

        public void BeforeOpenSession(ICashRegisterInfo device, IUser authUser, IViewManager viewManager)
        {
        }

        public void AfterOpenSession(ICashRegisterInfo device, PostResult result, IViewManager viewManager)
        {
        }
    }
}
