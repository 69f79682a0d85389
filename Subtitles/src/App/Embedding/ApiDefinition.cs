using System;
using AppKit;
using Foundation;
using ObjCRuntime;
using App.Logging;

namespace App.Embedding
{
	// @protocol SinglePaddleDelegate <NSObject>
	[Protocol (Name = "SinglePaddleDelegate")]
	interface ReceiptVerificationDelegate
	{
		[Abstract]
		[Export ("verificationSuccess:")]
		void OnVerificationSuccess (NSObject receipt);

		[Abstract]
		[Export ("verificationFail:")]
		void OnVerificationFail (NSObject receipt);
	}

	// @interface Paddle : NSObject
	[BaseType (typeof (NSObject), Name = "Paddle")]
	interface ProductLicensing
	{
		[Wrap ("Delegate")]
		PaddleDelegate TypedDelegate { get; set; }

		[NullAllowed, Export ("delegate", ArgumentSemantic.Weak)]
		NSObject Delegate { get; set; }

		// @property (readonly, nonatomic, strong) NSString * _Nullable activatedEmail;
		[NullAllowed, Export ("activatedEmail")]
		string ActivatedEmail { get; }

		// @property (readonly, nonatomic, strong) NSString * _Nullable activatedLicenceCode;
		[NullAllowed, Export ("activatedLicenceCode")]
		string ActivatedLicenceCode { get; }

		// @property (readonly, nonatomic) BOOL productActivated;
		[Export ("productActivated")]
		bool ProductActivated { get; }

		// @property (readonly, nonatomic, strong) NSNumber * _Nullable daysRemainingOnTrial;
		[NullAllowed, Export ("daysRemainingOnTrial")]
		NSNumber DaysRemainingOnTrial { get; }

		// @property BOOL isTimeTrial;
		[Export ("isTimeTrial")]
		bool IsTimeTrial { get; set; }

		// @property BOOL hasTrackingStarted;
		[Export ("hasTrackingStarted")]
		bool HasTrackingStarted { get; set; }

		// @property (nonatomic) BOOL isOpen;
		[Export ("isOpen")]
		bool IsOpen { get; set; }

		// @property BOOL willShowLicensingWindow;
		[Export ("willShowLicensingWindow")]
		bool WillShowLicensingWindow { get; set; }

		// @property BOOL willShowActivationAlert;
		[Export ("willShowActivationAlert")]
		bool WillShowActivationAlert { get; set; }

		// @property BOOL willSimplifyViews;
		[Export ("willSimplifyViews")]
		bool WillSimplifyViews { get; set; }

		// @property BOOL willContinueAtTrialEnd;
		[Export ("willContinueAtTrialEnd")]
		bool WillContinueAtTrialEnd { get; set; }

		// @property BOOL canForceExit;
		[Export ("canForceExit")]
		bool CanForceExit { get; set; }

		// -(void)setVendorId:(NSString * _Nonnull)vendorId;
		[Export ("setVendorId:")]
		void SetVendorId (string vendorId);

		// -(void)setApiKey:(NSString * _Nonnull)apiKey;
		[Export ("setApiKey:")]
		void SetApiKey (string apiKey);

		// -(void)setProductId:(NSString * _Nonnull)productId;
		[Export ("setProductId:")]
		void SetProductId (string productId);

		// -(void)setCustomProductHeading:(NSString * _Nonnull)productHeading;
		[Export ("setCustomProductHeading:")]
		void SetCustomProductHeading (string productHeading);

		// -(void)disableTrial:(BOOL)disableTrial;
		[Export ("disableTrial:")]
		void DisableTrial (bool disableTrial);

		// -(void)overridePrice:(NSString * _Nonnull)price;
		[Export ("overridePrice:")]
		void OverridePrice (string price);

		// -(void)disableTrialResetOnDeactivate;
		[Export ("disableTrialResetOnDeactivate")]
		void DisableTrialResetOnDeactivate ();

		// -(void)resetTrialOnVersionUpdateForMajorOnly:(BOOL)forMajorOnly;
		[Export ("resetTrialOnVersionUpdateForMajorOnly:")]
		void ResetTrialOnMajorVersionUpdate (bool forMajorOnly);

		// -(void)disableLicenseMigration;
		[Export ("disableLicenseMigration")]
		void DisableLicenseMigration ();

		// -(void)deactivateLicence;
		[Export ("deactivateLicence")]
		void Deactivate ();

		// -(void)startLicensing:(NSDictionary * _Nonnull)productInfo timeTrial:(BOOL)timeTrial withWindow:(NSWindow * _Nonnull)mainWindow;
		[Export ("startLicensing:timeTrial:withWindow:")]
		void StartLicensingWithWindow (NSDictionary productInfo, bool timeTrial, NSWindow mainWindow);

		// -(void)startLicensing:(NSString * _Nonnull)apiKey vendorId:(NSString * _Nonnull)vendorId productId:(NSString * _Nonnull)productId timeTrial:(BOOL)timeTrial productInfo:(NSDictionary * _Nonnull)productInfo withWindow:(NSWindow * _Nonnull)mainWindow;
		[Export ("startLicensing:vendorId:productId:timeTrial:productInfo:withWindow:")]
		void StartLicensing (string apiKey, string vendorId, string productId, bool timeTrial, NSDictionary productInfo, NSWindow mainWindow);

		// +(Paddle * _Nonnull)sharedInstance;
		[Static, Export ("sharedInstance")]
		ProductLicensing SharedInstance { get; }

		// -(void)startPurchase;
		[Export ("startPurchase")]
		void StartPurchase ();

		// -(void)showLicencing;
		[Export ("showLicencing")]
		void ShowLicencing ();
	}
}
