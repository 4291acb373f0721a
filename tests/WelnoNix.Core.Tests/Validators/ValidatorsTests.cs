/*
 * Tests the validator library against small sample models: order lines, orders and vouchers. Each
 * validator declares its rules in its constructor through AddRuleFor. Most tests resolve
 * validators from a container filled by AddValidators scanning this assembly, then call Validate
 * and read Failures. OrderValidator also checks each line through the injected line validator, and
 * line failures carry indexed paths such as "Lines[1].Sku". The last tests build ValidationService
 * and Rule directly, without the container.
 */
using Microsoft.Extensions.DependencyInjection;
using WelnoNix.Core.Validators;
using WelnoNix.Core.Validators.Abstractions;
using WelnoNix.Core.Validators.Interfaces;
using WelnoNix.Core.Validators.Rules;
using WelnoNix.Core.Validators.Services;

namespace WelnoNix.Core.Tests.Validators;

public class OrderLine
{
    public string Sku { get; set; } = "";
    public decimal Quantity { get; set; }
}

public class Order
{
    public string Code { get; set; } = "";
    public string Customer { get; set; } = "";
    public string? Email { get; set; }
    public string Zip { get; set; } = "";
    public int Priority { get; set; }
    public long Total { get; set; }
    public double Discount { get; set; }
    public List<OrderLine> Lines { get; set; } = [];
}

public class OrderLineValidator : ValidatorFor<OrderLine>
{
    public OrderLineValidator(IValidationService<OrderLine> service) : base(service)
    {
        AddRuleFor(l => l.Sku, "SKU").WithEmpty();
        AddRuleFor(l => l.Quantity, "Cantidad").GreaterThan(0m);
    }
}

public class OrderValidator : ValidatorFor<Order>
{
    /// <summary>
    /// The line validator is injected so the Lines rule can check each item; the tests expect item
    /// failures prefixed with "Lines[index]".
    /// </summary>
    public OrderValidator(IValidationService<Order> service, IValidator<OrderLine> lines) : base(service)
    {
        AddRuleFor(o => o.Code, "Código").WithEmpty().WithLength(4);
        // With StopOnFirstFailure false, every chained check is reported: for "Alejandra" (9
        // characters) the minimum of 3 passes, while the maximum of 5 and the range 2 to 4 both
        // fail and are both expected.
        AddRuleFor(o => o.Customer, "Cliente", StopOnFirstFailure: false).WithMinLength(3).WithMaxLength(5).WithLengthBetween(2, 4);
        AddRuleFor(o => o.Email, "Correo").WithEmail();
        AddRuleFor(o => o.Zip, "Postal").WithRegex(@"^\d{5}$");
        // Priority 5 passes the lower bound but fails both LessOrEqual(3) and EqualTo(2), and the
        // tests expect both messages.
        AddRuleFor(o => o.Priority, "Prioridad", StopOnFirstFailure: false).GreaterOrEqual(1L).LessOrEqual(3L).EqualTo(2L);
        AddRuleFor(o => o.Total, "Total").LessThan(100L);
        AddRuleFor(o => o.Discount, "Descuento").LessThan(1d);
        // Selects the whole object; the tests expect its failure under property name "Order" with
        // the given message as the full text.
        AddRuleFor(o => o, "Pedido").WithRequirement(o => o.Lines.Count <= 2, "Máximo dos líneas");
        // This rule keeps the default stop-at-first-failure behavior, so an empty list yields only
        // the "at least one item" message.
        AddRuleFor(o => o.Lines, "Líneas").WithEmpty()
            .WithCollectionItemsValidator(o => lines.SetValidatorFor(o.Lines, lines, "Lines"));
    }
}

public class Voucher
{
    public string Code { get; set; } = "";
    public decimal Amount { get; set; }
}

public class VoucherValidator : ValidatorFor<Voucher>
{
    public VoucherValidator(IValidationService<Voucher> service) : base(service)
    {
        // No display name is given, so the tests expect messages to use the property name itself.
        AddRuleFor(v => v.Code).WithLength(4);
        AddRuleFor(v => v.Amount).GreaterThan(0m);
    }
}

public class ValidatorsTests
{
    /// <summary>
    /// Each call builds its own provider and scope, so each test works with a separately resolved
    /// validator.
    /// </summary>
    static IValidator<T> Resolve<T>()
    {
        var provider = new ServiceCollection().AddValidators(typeof(ValidatorsTests).Assembly).BuildServiceProvider();
        return provider.CreateScope().ServiceProvider.GetRequiredService<IValidator<T>>();
    }

    /// <summary>
    /// Baseline that passes every Order rule: Code has 4 characters, "Ana" has 3 (within 3..5 and
    /// 2..4), Priority 2 is within 1..3 and equals 2, Total 10 is below 100, Discount 0.1 is below
    /// 1, and there is one line.
    /// </summary>
    static Order Valid() => new()
    {
        Code = "AB12", Customer = "Ana", Email = "ana@example.com", Zip = "12345",
        Priority = 2, Total = 10, Discount = 0.1, Lines = [new() { Sku = "S1", Quantity = 1 }],
    };

    [Fact]
    public void A_valid_model_has_no_failures()
    {
        var validator = Resolve<Order>();
        Assert.IsType<OrderValidator>(validator);
        Assert.True(validator.Validate(Valid()));
        Assert.Empty(validator.Failures);
    }

    [Fact]
    public void Each_rule_kind_reports_property_display_name_and_message()
    {
        var validator = Resolve<Order>();
        // Three lines break the two-line requirement, and the middle line (index 1) fails both its
        // SKU and quantity rules.
        var order = new Order
        {
            Code = "ABC", Customer = "Alejandra", Email = "nope", Zip = "12a45",
            Priority = 5, Total = 100, Discount = 1.5,
            Lines = [new() { Sku = "S1", Quantity = 1 }, new() { Sku = "", Quantity = 0 }, new() { Sku = "S3", Quantity = 2 }],
        };

        Assert.False(validator.Validate(order));
        var failures = validator.Failures.Select(f => $"{f.PropertyName}|{f.DisplayName}|{f.ErrorMessage}").ToList();

        Assert.Contains("Code|Código|Código must be 4 characters long.", failures);
        Assert.Contains("Customer|Cliente|Cliente must have at most 5 characters.", failures);
        Assert.Contains("Customer|Cliente|Cliente must have length between 2 and 4 characters.", failures);
        Assert.Contains("Email|Correo|Correo is not a valid email.", failures);
        Assert.Contains("Zip|Postal|Postal does not match the required pattern.", failures);
        Assert.Contains("Priority|Prioridad|Prioridad must be less than or equal to 3.", failures);
        Assert.Contains("Priority|Prioridad|Prioridad must be equal to 2.", failures);
        Assert.Contains("Total|Total|Total must be less than 100.", failures);
        Assert.Contains("Discount|Descuento|Descuento must be less than 1.", failures);
        Assert.Contains("Order|Pedido|Máximo dos líneas", failures);
        Assert.Contains("Lines[1].Sku|SKU|SKU is required.", failures);
        Assert.Contains("Lines[1].Quantity|Cantidad|Cantidad must be greater than 0.", failures);
    }

    [Fact]
    public void A_rule_stops_at_its_first_failure_when_asked_to()
    {
        var validator = Resolve<Order>();
        var order = Valid();
        // An empty Code fails WithEmpty, and the test expects just one Code failure, so
        // WithLength(4) is not reported after it.
        order.Code = "";
        order.Lines = [];

        Assert.False(validator.Validate(order));

        Assert.Single(validator.Failures, f => f.PropertyName == "Code");
        Assert.Equal("Código is required.", validator.Failures.Single(f => f.PropertyName == "Code").ErrorMessage);
        Assert.Equal(["Líneas must contain at least one item."], validator.Failures.Where(f => f.PropertyName == "Lines").Select(f => f.ErrorMessage));
    }

    [Fact]
    public void Messages_without_a_display_name_name_the_property()
    {
        var validator = Resolve<Voucher>();

        Assert.False(validator.Validate(new Voucher { Code = "AB1" }));

        Assert.Equal(["Code|Code must be 4 characters long.", "Amount|Amount must be greater than 0."],
            validator.Failures.Select(f => $"{f.DisplayName}|{f.ErrorMessage}"));

        var service = new ValidationService<Voucher>();
        service.AddRuleFor(v => v.Code).WithLength(4);
        Assert.False(service.Validate(new Voucher { Code = "AB1" }));
        Assert.Equal("Code|Code must be 4 characters long.", service.Failures.Select(f => $"{f.DisplayName}|{f.ErrorMessage}").Single());

        // Built with no selector and no display name, yet the test expects both the property name
        // and display name to be "Order", matching the model type.
        var whole = new Rule<Order>(null, null!, false);
        whole.WithRequirement(o => o.Lines.Count <= 2, "Máximo dos líneas");
        Assert.False(whole.IsValid(new Order { Lines = [new(), new(), new()] }));
        Assert.Equal("Order|Order|Máximo dos líneas", whole.Failures.Select(f => $"{f.PropertyName}|{f.DisplayName}|{f.ErrorMessage}").Single());
    }

    [Fact]
    public void A_requirement_that_throws_counts_as_a_failure()
    {
        var validator = Resolve<Order>();
        var order = Valid();
        // A null list makes the requirement lambda throw; the test expects this to be recorded as
        // that requirement's failure, not thrown.
        order.Lines = null!;

        Assert.False(validator.Validate(order));
        Assert.Contains(validator.Failures, f => $"{f.PropertyName}|{f.DisplayName}|{f.ErrorMessage}" == "Order|Pedido|Máximo dos líneas");

        var whole = new Rule<Order>(null, "Pedido", false);
        whole.WithRequirement(o => o.Lines.Count <= 2, "Máximo dos líneas");
        // Validating a null instance also makes the requirement fail, and exactly one failure is
        // expected.
        Assert.False(whole.IsValid(null));
        Assert.Single(whole.Failures);
    }

    [Fact]
    public void A_fractional_limit_on_a_whole_number_is_not_truncated()
    {
        // Priority 2 is less than 2.5, so the check passes; cutting the limit down to 2 would make
        // it fail. For the nullable rule, 2 is not greater than 2.5 but 3 is.
        var below = new Rule<Order>((Order o) => o.Priority, "Prioridad", false);
        below.LessThan(2.5);
        var nullable = new Rule<int?>((int? n) => n, "Cantidad", false);
        nullable.GreaterThan(2.5m);

        Assert.True(below.IsValid(new Order { Priority = 2 }));
        Assert.Equal((false, true), (nullable.IsValid(2), nullable.IsValid(3)));
    }
}
