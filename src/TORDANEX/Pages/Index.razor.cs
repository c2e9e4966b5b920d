/*
 * Renders a page where a signed-in user enters an order number and a scanned box number, then
 * assigns the box to the order through AuthService's "assignboxtoorder" request. OnSubmit sends
 * the form model and translates any server error into German through errorMap. A
 * PreconditionFailed reply reveals a force checkbox. On success it keeps the response, prepends it
 * to the session history and resets the form. BuildRenderTree draws the form, the history table
 * and, while a response waits to be acknowledged, a modal. OnAlertOK dismisses that modal and puts
 * focus back on the order field, and the loading flag disables the inputs while a request runs.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Net.Http;
using System.Threading.Tasks;
using TORDANEX.Shared;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Components;
using Microsoft.AspNetCore.Components.Forms;
using Microsoft.AspNetCore.Components.Rendering;
using Microsoft.AspNetCore.Components.Web;

namespace TORDANEX.Pages
{
	/// <summary>
	/// Only authenticated users reach this component, and it is served at the site root.
	/// </summary>
	[Authorize]
	[Route("/")]
	public class Index : ComponentBase
	{
		[Inject]
		private IAuthService AuthService { get; set; }
		[Inject]
		private NavigationManager Navigation { get; set; }

		/// <summary>
		/// Bound as the EditForm model. It is replaced with a fresh instance after each successful
		/// assignment, which empties both inputs and resets Force.
		/// </summary>
		private AssignBoxRequest assignBoxRequest = new AssignBoxRequest();
		/// <summary>
		/// While this is non-null the success modal is rendered. OnAlertOK sets it back to null.
		/// </summary>
		private AssignBoxResponse assignBoxResponse;
		/// <summary>
		/// Newest assignment first, because successes are inserted at index 0. Nothing in this
		/// class removes entries, so the list lasts as long as the component.
		/// </summary>
		private List<AssignBoxResponse> lastAssignments = new List<AssignBoxResponse>();
		private string error;
		/// <summary>
		/// Set when the server answers PreconditionFailed and cleared only by a successful
		/// assignment, so the checkbox stays visible across failed retries.
		/// </summary>
		private bool showForce;
		private bool loading;
		/// <summary>
		/// Filled by the reference capture in BuildFormContent and used to move keyboard focus to
		/// the order number field.
		/// </summary>
		private InputText inputOrderNumber;

		/// <summary>
		/// Keys are English phrases from server error messages and values are the German texts
		/// shown instead. MapError replaces each key wherever it occurs, so a message containing
		/// "Box not found" is shown as "Die Boxnummer wurde nicht gefunden".
		/// </summary>
		private Dictionary<string, string> errorMap = new Dictionary<string, string>() {
			{ "SessionToken header is missing", "Bitte neu einloggen" },
			{ "SessionToken is invalid", "Bitte neu einloggen" },
			{ "Request body must be a valid JSON", "Ein unerwarteter Fehler ist aufgetreten, bitte nochmal versuchen" },
			{ "Request body must contain orderNumber and obu", "Bitte alle Felder ausfüllen"},
			{ "Order is not paid", "Die Bestellung ist nicht bezahlt. Keine Box ausgeben!" },
			{ "Order is not a pickup order", "Die Bestellung wurde nicht als \"Abholung\" bestellt, kann aber auf Kundenwunsch trotzdem ausgegeben werden. Dazu muss der Haken bei \"Trotzdem zuweisen\" gesetzt werden." },
			{ "Order is not open", "Die Bestellung wurde bereits abgeschlossen. Keine Box ausgeben!" },
			{ "Order not found", "Die Bestellung wurde nicht gefunden, bitte die Bestellnummer prüfen" },
			{ "Order already fullfilled", "Die Bestellung wurde bereits komplett ausgegeben. Keine Box mehr ausgeben!" },
			{ "Box already assigned", "Die Mautbox wurde bereits ausgegeben, bitte eine andere Box verwenden" },
			{ "Box not found", "Die Boxnummer wurde nicht gefunden" },
			{ "Order does not contain MB.ES-IT-PT-FR", "Die Bestellung enthält keine PKW Boxen (bis 3m Höhe). Wohnmobilboxen können nicht direkt abgeholt werden!" }
		};

		/// <summary>
		/// The sequence numbers passed to the builder identify source positions for Blazor's
		/// diffing, so each call keeps a fixed number even inside loops and branches. The layout is
		/// a two-column table with the form on the left and a scan hint image on the right, then
		/// the history table and the modal.
		/// </summary>
		protected override void BuildRenderTree(RenderTreeBuilder builder)
		{
			builder.OpenComponent<PageTitle>(0);
			builder.AddAttribute(1, "ChildContent", (RenderFragment)(title => title.AddContent(2, "maut1 - Mautbox Ausgabe")));
			builder.CloseComponent();
			builder.AddMarkupContent(3, "\n\n<h1>Mautbox Ausgabe</h1>\n\n");

			builder.OpenElement(4, "table");
			builder.OpenElement(5, "tr");
			builder.OpenElement(6, "td");
			builder.AddAttribute(7, "style", "width:50%;");
			builder.OpenComponent<EditForm>(8);
			builder.AddAttribute(9, "class", "form-signin");
			// EditForm raises OnValidSubmit only after the DataAnnotationsValidator inside the
			// form reports no errors.
			builder.AddAttribute(10, "OnValidSubmit", EventCallback.Factory.Create<EditContext>(this, OnSubmit));
			builder.AddAttribute(11, "Model", assignBoxRequest);
			// The EditContext argument is ignored, and BuildFormContent is used directly as the
			// form's child content.
			builder.AddAttribute(12, "ChildContent", (RenderFragment<EditContext>)(context => BuildFormContent));
			builder.CloseComponent();
			builder.CloseElement();
			builder.AddMarkupContent(13, "\n");
			builder.AddMarkupContent(14, "<td style=\"text-align:center;\"><p>\nBoxnummer an der Seite der Mautbox scannen:<br>\n<img src=\"img/mautbox-scan.jpg\" alt=\"Mautbox scannen\" width=\"80%\"></p></td>");
			builder.CloseElement();
			builder.CloseElement();

			// The history section is rendered only once at least one assignment succeeded in this
			// component instance.
			if (lastAssignments.Count > 0)
			{
				builder.AddMarkupContent(15, "<br>\n<br>\n");
				builder.AddMarkupContent(16, "<h3>Letzte Box-Ausgaben</h3>\n");
				builder.OpenElement(17, "table");
				builder.AddAttribute(18, "class", "table table-striped");
				builder.AddMarkupContent(19, "<thead><tr><th>Bestellnummer</th>\n<th>Boxnummer</th>\n<th>Kennzeichen</th>\n<th>Uhrzeit</th></tr></thead>\n");
				builder.OpenElement(20, "tbody");
				foreach (var r in lastAssignments)
				{
					builder.OpenElement(21, "tr");
					builder.OpenElement(22, "td");
					builder.AddContent(23, r.OrderNumber);
					builder.CloseElement();
					builder.OpenElement(24, "td");
					builder.AddContent(25, r.OBU);
					builder.CloseElement();
					builder.OpenElement(26, "td");
					builder.AddContent(27, r.LicensePlate);
					builder.AddContent(28, " (");
					builder.AddContent(29, r.Country);
					builder.AddContent(30, ")");
					builder.CloseElement();
					builder.OpenElement(31, "td");
					// Shown as day.month.year with 24-hour time and seconds.
					builder.AddContent(32, r.TimeStamp.ToString("dd.MM.yyyy HH:mm:ss"));
					builder.CloseElement();
					builder.CloseElement();
				}
				builder.CloseElement();
				builder.CloseElement();
			}

			// ConfirmCallback points at OnAlertOK, which hides the modal by clearing
			// assignBoxResponse.
			if (assignBoxResponse != null)
			{
				builder.OpenComponent<ModalAlert>(33);
				builder.AddAttribute(34, "Title", "Mautbox registriert");
				builder.AddAttribute(35, "ConfirmCallback", new Func<Task>(OnAlertOK));
				builder.AddAttribute(36, "ChildContent", (RenderFragment)BuildAlertContent);
				builder.CloseComponent();
			}
		}

		/// <summary>
		/// Builds the form fields, the optional force checkbox, the submit button, the spinner and
		/// the error label. It reads loading, showForce and error at render time, so changing those
		/// fields and re-rendering updates the form.
		/// </summary>
		private void BuildFormContent(RenderTreeBuilder form)
		{
			form.OpenComponent<DataAnnotationsValidator>(40);
			form.CloseComponent();
			form.AddMarkupContent(41, "\n\n<label for=\"inputOrderNumber\" class=\"sr-only\">Bestellnummer</label>\n");

			form.OpenComponent<InputText>(42);
			form.AddAttribute(43, "id", "inputOrderNumber");
			form.AddAttribute(44, "class", "form-control");
			form.AddAttribute(45, "placeholder", "12345");
			form.AddAttribute(46, "autofocus", true);
			// Inputs are disabled while a request runs, so the model cannot change mid-request.
			form.AddAttribute(47, "disabled", loading);
			form.AddAttribute(48, "required", true);
			form.AddAttribute(49, "Value", assignBoxRequest.OrderNumber);
			form.AddAttribute(50, "ValueChanged", EventCallback.Factory.Create<string>(this, value => assignBoxRequest.OrderNumber = value));
			form.AddAttribute(51, "ValueExpression", (Expression<Func<string>>)(() => assignBoxRequest.OrderNumber));
			// Keeps a reference to the rendered InputText so OnAfterRenderAsync and OnAlertOK can
			// focus its element.
			form.AddComponentReferenceCapture(52, component => inputOrderNumber = (InputText)component);
			form.CloseComponent();
			form.AddMarkupContent(53, "\n");
			form.OpenComponent<ValidationMessage<string>>(54);
			form.AddAttribute(55, "For", (Expression<Func<string>>)(() => assignBoxRequest.OrderNumber));
			form.CloseComponent();
			form.AddMarkupContent(56, "\n<br>\n<label for=\"inputObu\" class=\"sr-only\">Boxnummer</label>\n");

			form.OpenComponent<InputText>(57);
			form.AddAttribute(58, "id", "inputObu");
			form.AddAttribute(59, "class", "form-control");
			form.AddAttribute(60, "placeholder", "000490912345678");
			// The browser requires the whole value to be exactly 15 digits, the same length as the
			// placeholder, before the form submits.
			form.AddAttribute(61, "pattern", "\\d{15}");
			form.AddAttribute(62, "disabled", loading);
			form.AddAttribute(63, "required", true);
			form.AddAttribute(64, "Value", assignBoxRequest.OBU);
			form.AddAttribute(65, "ValueChanged", EventCallback.Factory.Create<string>(this, value => assignBoxRequest.OBU = value));
			form.AddAttribute(66, "ValueExpression", (Expression<Func<string>>)(() => assignBoxRequest.OBU));
			form.CloseComponent();
			form.AddMarkupContent(67, "\n");
			form.OpenComponent<ValidationMessage<string>>(68);
			form.AddAttribute(69, "For", (Expression<Func<string>>)(() => assignBoxRequest.OBU));
			form.CloseComponent();

			// The force checkbox appears only after a PreconditionFailed response. Ticking it sets
			// Force on the model that the next submit sends.
			if (showForce)
			{
				form.AddMarkupContent(70, "<br>\n");
				form.OpenElement(71, "label");
				form.AddAttribute(72, "for", "checkForce");
				form.AddMarkupContent(74, "Trotzdem zuweisen\n");
				form.OpenComponent<InputCheckbox>(75);
				form.AddAttribute(76, "id", "checkForce");
				form.AddAttribute(77, "disabled", loading);
				form.AddAttribute(78, "Value", assignBoxRequest.Force);
				form.AddAttribute(79, "ValueChanged", EventCallback.Factory.Create<bool>(this, value => assignBoxRequest.Force = value));
				form.AddAttribute(80, "ValueExpression", (Expression<Func<bool>>)(() => assignBoxRequest.Force));
				form.CloseComponent();
				form.CloseElement();
				form.AddMarkupContent(81, "\n");
				form.OpenComponent<ValidationMessage<bool>>(82);
				form.AddAttribute(83, "For", (Expression<Func<bool>>)(() => assignBoxRequest.Force));
				form.CloseComponent();
				form.AddMarkupContent(84, "\n<br>");
			}

			form.AddMarkupContent(85, "<br>\n");
			form.OpenElement(86, "button");
			form.AddAttribute(87, "class", "btn btn-lg btn-primary btn-block");
			form.AddAttribute(88, "type", "submit");
			form.AddAttribute(89, "disabled", loading);
			form.AddContent(90, "Zuweisen");
			form.CloseElement();
			form.AddMarkupContent(91, "\n");
			form.OpenElement(92, "span");
			form.AddAttribute(93, "class", "loading-spinner");
			// The spinner is hidden whenever loading is false.
			form.AddAttribute(94, "hidden", !loading);
			form.CloseElement();
			form.AddMarkupContent(95, "\n\n");
			form.OpenElement(96, "label");
			form.AddAttribute(97, "class", "text-danger");
			// A null error renders an empty label, so no message shows until a submit fails.
			form.AddContent(98, error);
			form.CloseElement();
		}

		private void BuildAlertContent(RenderTreeBuilder alert)
		{
			alert.AddMarkupContent(100, "<p>Die Mautbox wurde erfolgreich der Bestellung zugewiesen.</p>\n");
			alert.OpenElement(101, "table");
			alert.OpenElement(102, "tr");
			alert.AddMarkupContent(103, "<td>Bestellnummer:</td>\n");
			alert.OpenElement(104, "td");
			alert.AddContent(105, assignBoxResponse.OrderNumber);
			alert.CloseElement();
			alert.CloseElement();
			alert.OpenElement(106, "tr");
			alert.AddMarkupContent(107, "<td>Boxnummer:</td>\n");
			alert.OpenElement(108, "td");
			alert.AddContent(109, assignBoxResponse.OBU);
			alert.CloseElement();
			alert.CloseElement();
			alert.OpenElement(110, "tr");
			alert.AddMarkupContent(111, "<td>Kennzeichen:</td>\n");
			alert.OpenElement(112, "td");
			alert.AddContent(113, assignBoxResponse.LicensePlate);
			alert.AddContent(114, " (");
			alert.AddContent(115, assignBoxResponse.Country);
			alert.AddContent(116, ")");
			alert.CloseElement();
			alert.CloseElement();
			alert.CloseElement();
			alert.AddMarkupContent(117, "\n<br>");
			// Wording depends on the open box count. 0 reports the order as closed, 1 uses the
			// singular sentence, and any other value goes through default. For example, 3 renders
			// "In der Bestellung sind noch 3 Mautboxen offen".
			switch (assignBoxResponse.BoxesOpen)
			{
				case 0:
					alert.AddMarkupContent(118, "<p>Die Bestellung ist abgeschlossen</p>");
					break;
				case 1:
					alert.AddMarkupContent(119, "<p>In der Bestellung ist noch eine Mautbox offen</p>");
					break;
				default:
					alert.OpenElement(120, "p");
					alert.AddContent(121, "In der Bestellung sind noch ");
					alert.AddContent(122, assignBoxResponse.BoxesOpen);
					alert.AddContent(123, " Mautboxen offen");
					alert.CloseElement();
					break;
			}
		}

		/// <summary>
		/// Focuses the order number field once, after the first render. Element is only set after
		/// the input has rendered, which is why it is checked for null.
		/// </summary>
		protected override async Task OnAfterRenderAsync(bool firstRender)
		{
			await base.OnAfterRenderAsync(firstRender);
			if (firstRender && inputOrderNumber?.Element != null)
			{
				await inputOrderNumber.Element.Value.FocusAsync();
			}
		}

		async Task OnSubmit()
		{
			// Clears the previous message so a retry does not show a stale error.
			error = null;
			try
			{
				// Blazor re-renders once the handler first awaits, so the inputs and button appear
				// disabled and the spinner shows during the request.
				loading = true;
				var result = await AuthService.SendRequest<AssignBoxResponse>(HttpMethod.Post, "assignboxtoorder", Navigation, assignBoxRequest, true);
				// A non-empty Error on the result counts as failure, even though no exception was
				// thrown.
				if (!string.IsNullOrEmpty(result.Error))
				{
					error = MapError(result.Error);
					// HTTP 412 reveals the checkbox. The model is kept, so the user can tick it
					// and resubmit the same numbers.
					if (result.StatusCode == System.Net.HttpStatusCode.PreconditionFailed)
					{
						showForce = true;
					}
					// Returning early still runs the finally block, which resets loading.
					return;
				}
				assignBoxResponse = result;
				// Inserted at the front so the history table shows the most recent assignment
				// first.
				lastAssignments.Insert(0, result);
				showForce = false;
				assignBoxRequest = new AssignBoxRequest();
			}
			catch (Exception ex)
			{
				// Exception messages are shown as they are, without going through MapError.
				error = ex.Message;
			}
			finally
			{
				// Runs on success, mapped error and exception alike. Blazor re-renders after the
				// handler completes, which re-enables the form.
				loading = false;
			}
		}

		/// <summary>
		/// Clears the response so the modal disappears, then returns focus to the order field for
		/// the next scan.
		/// </summary>
		async Task OnAlertOK()
		{
			assignBoxResponse = null;
			StateHasChanged();
			if (inputOrderNumber?.Element != null)
			{
				await inputOrderNumber.Element.Value.FocusAsync();
			}
		}

		/// <summary>
		/// Applies every errorMap replacement in turn to the message. Text that matches no key
		/// passes through unchanged, so unknown server errors still appear in English.
		/// </summary>
		private string MapError(string error)
		{
			foreach (var (oldValue, newValue) in errorMap)
			{
				error = error.Replace(oldValue, newValue);
			}
			return error;
		}
	}
}
